/*
 * Exposes create, read and delete actions for customer contacts, plus ticket and contact-mode
 * lists, over one OdataRepository per controller instance. Reads that return queries are turned
 * into a List before returning. Add and Remove call SaveChanges after the repository call. Dispose
 * releases the repository when Web API disposes the controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using Jalredex.TicketingSystem.API.Models;
using Jalredex.TicketingSystem.API.Repository;
using Jalredex.TicketingSystem.EntityModel;

namespace Jalredex.TicketingSystem.API.Controllers
{
    /// <summary>
    /// The repository keeps one context for the request: Add and Remove only mark the contact in it,
    /// so each of them saves the change within its own request.
    /// </summary>
    public class OdataController : ApiController
    {
        readonly IOdataRepository _odataRepository = new OdataRepository();

        /// <summary>
        /// Three actions share the name CustomerContacts; Web API picks among them by HTTP verb and
        /// by whether a key is supplied in the query string.
        /// </summary>
        [HttpGet]
        public List<CustomerContact> CustomerContacts()
        {
            // ToList runs the query inside the action, so serialisation works on objects that are
            // already loaded.
            return _odataRepository.CustomerContacts().ToList();
        }

        [HttpGet]
        public CustomerContact CustomerContacts(int key)
        {
            return _odataRepository.CustomerContacts(key);
        }

        /// <summary>
        /// The probe contact comes in the body, so this read is a POST.
        /// </summary>
        [HttpPost]
        public List<CustomerContact> CustomerContacts([FromBody] CustomerContact customerContact)
        {
            return _odataRepository.CustomerContacts(customerContact).ToList();
        }

        [HttpPost]
        public CustomerContact Add([FromBody] CustomerContact customerContact)
        {
            var added = _odataRepository.Add(customerContact);
            _odataRepository.SaveChanges();
            return added;
        }

        [HttpPost]
        public CustomerContact Remove(int key)
        {
            // The contact is looked up by key first, and that same instance is passed to Remove,
            // so the removal marks an entity the repository already holds.
            var removed = _odataRepository.Remove(_odataRepository.CustomerContacts(key));
            _odataRepository.SaveChanges();
            return removed;
        }

        [HttpGet]
        public bool CustomerContactExists(int key)
        {
            return _odataRepository.CustomerContactExists(key);
        }

        [HttpGet]
        public List<uspGetTickets_Result> uspGetTickets()
        {
            return _odataRepository.uspGetTickets();
        }

        [HttpGet]
        public List<ContactModeDto> GetContactsMode()
        {
            return _odataRepository.GetContactsMode();
        }

        [HttpPost]
        public bool Update([FromBody] CustomerContactUpdateDto contacts)
        {
            // The body must hold both the existing and the new contact; a missing body leaves
            // contacts null and this line throws.
            return _odataRepository.Update(contacts.ExistingContact, contacts.NewContact);
        }

        [HttpPost]
        public void UpdateCustomerContactIntuitiveID(int ContactID, string Intcontactid, Guid Customerid)
        {
            _odataRepository.UpdateCustomerContactIntuitiveID(ContactID, Intcontactid, Customerid);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _odataRepository.Dispose(disposing);
            }
            base.Dispose(disposing);
        }
    }
}
