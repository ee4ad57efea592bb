/*
 * Accepts an ErrorLog in the JSON body and hands it to the error repository. Because the action
 * returns void, Web API answers with 204 No Content.
 */
using System.Web.Http;
using Jalredex.TicketingSystem.API.Repository;
using Jalredex.TicketingSystem.EntityModel;

namespace Jalredex.TicketingSystem.API.Controllers
{
    public class ErrorLogController : ApiController
    {
        readonly IErrorRepository _errorRepository = new ErrorLogRepository();

        [HttpPost]
        public void LogError([FromBody] ErrorLog errorLog)
        {
            _errorRepository.LogError(errorLog);
        }
    }
}
