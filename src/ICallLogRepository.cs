/*
 * Declares call-log persistence: saving and updating call records, reading the ongoing call for a
 * username, and mapping or storing user extensions.
 */
using Jalredex.TicketingSystem.API.Models;
using Jalredex.TicketingSystem.EntityModel;
using System.Collections.Generic;

namespace Jalredex.TicketingSystem.API.Repository
{
    public interface ICallLogRepository
    {
        string Save(CallLog callLog);
        string Update(CallLog callLog);
        List<UserExtension> MapUserExtention();
        CallLog GetOnGoingCall(string username);
        bool SaveUserExtensions(List<ReadUser> extension);
    }
}
