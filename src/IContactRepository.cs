/*
 * Declares a lookup that returns contact result rows for a caller id string.
 */
using System.Collections.Generic;
using Jalredex.TicketingSystem.EntityModel;

namespace Jalredex.TicketingSystem.API.Repository
{
    public interface IContactRepository
    {
        List<uspGetContacts_Result> GetContactsByPhoneNo(string callerId);     
    }
}
