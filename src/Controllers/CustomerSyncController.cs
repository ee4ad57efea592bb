/*
 * Wraps CustomerSyncRepository for contact synchronisation, with one repository per controller
 * instance. Each fetch action gets the sync log id through an out parameter and packs it with the
 * contact list into an anonymous object. The JSON formatter serialises that object with contacts
 * and syncLogId properties.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;
using Jalredex.TicketingSystem.API.Models;
using Jalredex.TicketingSystem.API.Repository;
using Jalredex.TicketingSystem.EntityModel;

namespace Jalredex.TicketingSystem.API.Controllers
{
    /// <summary>
    /// The three fetches are POSTs: each starts a sync run and writes its sync log row. They answer
    /// with the contacts and the syncLogId to pass on to InsertOrUpdateTTSCustomerContact.
    /// </summary>
    public class CustomerSyncController : ApiController
    {
        readonly ICustomerSyncRepository _customerSyncRepository = new CustomerSyncRepository();

        [HttpGet]
        public CustomerContactSyncLog GetLastRunCustomerSyncLog()
        {
            return _customerSyncRepository.GetLastRunCustomerSyncLog();
        }

        /// <summary>
        /// lastRunDate and currentUser are simple types, so Web API binds them from the query
        /// string even on this POST.
        /// </summary>
        [HttpPost]
        public object GetCustomerContactsFromIntutive(DateTime lastRunDate, string currentUser)
        {
            int syncLogId;
            var contacts = _customerSyncRepository.GetCustomerContactsFromIntutive(lastRunDate, currentUser, out syncLogId);
            return new { contacts, syncLogId };
        }

        [HttpPost]
        public object GetCustomerContactsFromIntutiveByDay(DateTime lastRunDate, string currentUser)
        {
            int syncLogId;
            var contacts = _customerSyncRepository.GetCustomerContactsFromIntutiveByDay(lastRunDate, currentUser, out syncLogId);
            return new { contacts, syncLogId };
        }

        [HttpPost]
        public object GetAllCustomerContactsFromIntutive(string currentUser)
        {
            int syncLogId;
            var contacts = _customerSyncRepository.GetAllCustomerContactsFromIntutive(currentUser, out syncLogId);
            return new { contacts, syncLogId };
        }

        /// <summary>
        /// The contact list is bound from the JSON body, while currentUser and syncLogId come from
        /// the query string, so a request must supply both parts.
        /// </summary>
        [HttpPost]
        public bool InsertOrUpdateTTSCustomerContact([FromBody] List<CustomerContactDto> contacts, string currentUser, int syncLogId)
        {
            return _customerSyncRepository.InsertOrUpdateTTSCustomerContact(contacts, currentUser, syncLogId);
        }
    }
}
