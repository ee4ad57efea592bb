/*
 * Declares internal email-history storage: logging one history entry and returning entries as an
 * IQueryable that callers can filter further.
 */
using System.Linq;
using Jalredex.TicketingSystem.EntityModel;

namespace Jalredex.TicketingSystem.API.Repository
{
    interface INotificationRepository
    {
        void logEmailHistory(EmailHistory history);
        IQueryable<EmailHistory> GetAllHistory();
    }
}
