/*
 * Looks up contacts by caller phone number. callerId comes from the query string, and the
 * repository's uspGetContacts_Result rows are returned unchanged as JSON.
 */
using System.Collections.Generic;
using System.Web.Http;
using Jalredex.TicketingSystem.API.Repository;
using Jalredex.TicketingSystem.EntityModel;

namespace Jalredex.TicketingSystem.API.Controllers
{
    public class ContactController : ApiController
    {
        readonly IContactRepository _contactRepository = new ContactRepository();

        [HttpGet]
        public List<uspGetContacts_Result> GetContactsByPhoneNo(string callerId)
        {
            return _contactRepository.GetContactsByPhoneNo(callerId);
        }
    }
}
