using System;
using System.Collections.Generic;
using System.Data.Entity;
using Jalredex.TicketingSystem.EntityModel;
using Jalredex.TicketingSystem.API.Models;

namespace Jalredex.TicketingSystem.API.Repository
{
    /// <summary>
    /// Contact storage, ticket listing and contact audit operations for the ticketing database.
    /// </summary>
    public interface IOdataRepository
    {
        DbSet<CustomerContact> CustomerContacts();
        CustomerContact CustomerContacts(int key);  
         /// <summary>
         /// Matches on any single shared field, not on all of them.
         /// </summary>
         DbSet<CustomerContact> CustomerContacts(CustomerContact CustomerContact);
        int SaveChanges();
        CustomerContact Add(CustomerContact customerContact);
        CustomerContact Remove(CustomerContact customerContact);
        bool CustomerContactExists(int key);
        List<uspGetTickets_Result> uspGetTickets();

        List<ContactModeDto> GetContactsMode();

        /// <summary>
        /// Records audit entries for changed fields only and does not modify the stored contact.
        /// </summary>
        bool Update(CustomerContact existingcontactinstance, CustomerContact newcontactinstance);

        void UpdateCustomerContactIntuitiveID(int ContactID, string Intcontactid,Guid Customerid);
    }
}
