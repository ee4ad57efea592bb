/*
 * Returns the repository's EmailHistory query as an IQueryable. The JSON formatter enumerates it
 * after the action returns, and that is when the query actually runs.
 */
using System.Linq;
using System.Web.Http;
using Jalredex.TicketingSystem.API.Repository;
using Jalredex.TicketingSystem.EntityModel;

namespace Jalredex.TicketingSystem.API.Controllers
{
    public class NotificationController : ApiController
    {
        readonly INotificationRepository _notificationRepository = new NotificationRepository();

        [HttpGet]
        public IQueryable<EmailHistory> GetAllHistory()
        {
            return _notificationRepository.GetAllHistory();
        }
    }
}
