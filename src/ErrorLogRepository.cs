using Jalredex.TicketingSystem.EntityModel;

namespace Jalredex.TicketingSystem.API.Repository
{
    /// <summary>
    ///     Error log implmentation
    /// </summary>
    public class ErrorLogRepository : IErrorRepository
    {
        /// <summary>
        ///     log error to save exception from system
        /// </summary>
        public void LogError(ErrorLog errorLog)
        {
            // Uses its own context, so the log is saved even when the caller's context failed.
            using (var context = new Ralteto_DatabaseEntities())
            {
                context.ErrorLogs.Add(errorLog);
                context.SaveChanges();
            }
        }
    }
}
