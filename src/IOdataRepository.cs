/*
 * Declares the data-access contract for customer contacts: lookups by key or by sample, staging of
 * adds and removes that SaveChanges commits, audited field comparison, the ticket list, contact
 * modes and writing of external customer and contact ids.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Jalredex.TicketingSystem.EntityModel;
using Jalredex.TicketingSystem.API.Models;

namespace Jalredex.TicketingSystem.API.Repository
{
    public interface IOdataRepository
    {
        DbSet<CustomerContact> CustomerContacts();
        CustomerContact CustomerContacts(int key);  
         IQueryable<CustomerContact> CustomerContacts(CustomerContact CustomerContact);
        int SaveChanges();
        CustomerContact Add(CustomerContact customerContact);
        CustomerContact Remove(CustomerContact customerContact);
        bool CustomerContactExists(int key);
        void Dispose(bool disposing);
        List<uspGetTickets_Result> uspGetTickets();

        List<ContactModeDto> GetContactsMode();

        /// <summary>
        /// Returns whether audit entries were written; the stored contact itself is left unchanged.
        /// </summary>
        bool Update(CustomerContact existingcontactinstance, CustomerContact newcontactinstance);

        void UpdateCustomerContactIntuitiveID(int contactId, string externalCustomerId, Guid externalContactId);
    }
}
