/*
 * Exposes call-log operations over HTTP; each action passes its arguments unchanged to one
 * CallLogRepository and returns that repository's answer as JSON. Save and Update take a CallLog
 * from the JSON body and return the repository's string. GetOnGoingCall reads username from the
 * query string.
 */
using System.Collections.Generic;
using System.Web.Http;
using Jalredex.TicketingSystem.API.Models;
using Jalredex.TicketingSystem.API.Repository;
using Jalredex.TicketingSystem.EntityModel;

namespace Jalredex.TicketingSystem.API.Controllers
{
    public class CallLogController : ApiController
    {
        /// <summary>
        /// Web API builds a new controller for each request, so each request gets its own
        /// repository instance.
        /// </summary>
        readonly ICallLogRepository _callLogRepository = new CallLogRepository();

        [HttpPost]
        public string Save([FromBody] CallLog callLog)
        {
            return _callLogRepository.Save(callLog);
        }

        [HttpPost]
        public string Update([FromBody] CallLog callLog)
        {
            return _callLogRepository.Update(callLog);
        }

        [HttpGet]
        public List<UserExtension> MapUserExtention()
        {
            return _callLogRepository.MapUserExtention();
        }

        [HttpGet]
        public CallLog GetOnGoingCall(string username)
        {
            return _callLogRepository.GetOnGoingCall(username);
        }

        [HttpPost]
        public bool SaveUserExtensions([FromBody] List<ReadUser> extension)
        {
            return _callLogRepository.SaveUserExtensions(extension);
        }
    }
}
