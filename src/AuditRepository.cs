/*
 * Writes a batch of activity log rows through one stored-procedure call and reports the outcome as
 * a bool. The procedure object is built first. A plain DbContext is then opened on the entity
 * context's connection string, and the EntityFrameworkExtras ExecuteStoredProcedure extension runs
 * on that context's Database.
 */
using System;
using System.Collections.Generic;
using EntityFrameworkExtras.EF6;
using System.Data.Entity;
using Jalredex.TicketingSystem.EntityModel;

namespace Jalredex.TicketingSystem.API.Repository
{
    public class AuditRepository : IAuditRepository
    {
        public bool InsertMultipleActivity(List<ActivityDataTest> activitiesData, string updatedBy, int activityRefrenceId)
        {
            bool status = false;
            // The whole list goes to the procedure in one call, not row by row, and the user and
            // reference id are passed unchanged.
            var spInsertMultipleActivity = new uspInsertMultipleActivityLog()
            {
                ActivitiesData = activitiesData,
                ActivityBy = updatedBy,
                ActivityReferenceID = activityRefrenceId
            };

            // The result becomes true only after the procedure returns. Any exception from opening
            // either context or running the procedure leaves it false.
            try
            {
                using (var context = new Ralteto_DatabaseEntities())
                {
                    using (DbContext db =
                        new DbContext(context.Database.Connection.ConnectionString))
                    {
                        db.Database.ExecuteStoredProcedure(spInsertMultipleActivity);
                        status = true;
                    }
                }
            }
            catch (Exception)
            {
                status = false;
            }

            return status;
        }
    }
}
