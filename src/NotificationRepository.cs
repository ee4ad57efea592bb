/*
 * Reads and writes email history through one context that each repository instance creates and
 * keeps for its lifetime.
 */
using System.Linq;
using Jalredex.TicketingSystem.EntityModel;

namespace Jalredex.TicketingSystem.API.Repository
{
    public class NotificationRepository : INotificationRepository
    {
        private readonly Ralteto_DatabaseEntities _jalredexDb;

        public NotificationRepository()
        {
            _jalredexDb = new Ralteto_DatabaseEntities();
            // With validation off, SaveChanges writes entities without running entity validation
            // first.
            _jalredexDb.Configuration.ValidateOnSaveEnabled = false;
        }


        public IQueryable<EmailHistory> GetAllHistory()
        {
            // The query is deferred and bound to this instance's context, so it runs only when
            // enumerated, against that context.
            return _jalredexDb.EmailHistories;
        }


        /// <summary>
        ///     Create log for email notification
        /// </summary>
        /// <param name="history">Instacen of history parameter</param>
        public void logEmailHistory(EmailHistory history)
        {
            _jalredexDb.EmailHistories.Add(history);
            _jalredexDb.SaveChanges();
        }
    }
}
