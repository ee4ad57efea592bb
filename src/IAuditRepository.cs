/*
 * Declares a storage operation that records a list of activity entries for one reference id,
 * attributed to an updating user.
 */
using System.Collections.Generic;
using Jalredex.TicketingSystem.EntityModel;

namespace Jalredex.TicketingSystem.API.Repository
{
    public interface IAuditRepository
    {
        bool InsertMultipleActivity(List<ActivityDataTest> activitiesData, string updatedBy, int activityRefrenceId);       
    }
}
