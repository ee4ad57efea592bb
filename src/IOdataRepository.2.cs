using System.Collections.Generic;
using System.Data.Entity;
using Jalredex.TicketingSystem.API.Models;
using Jalredex.TicketingSystem.EntityModel;

namespace Jalredex.TicketingSystem.API.Repository
{
    public interface IOdataRepository
    {
        /// <summary>
        /// Exposes the Entity Framework set itself, so callers can compose queries on it; changes
        /// persist only after SaveChanges.
        /// </summary>
        DbSet<CustomerContact> CustomerContacts();
        CustomerContact CustomerContacts(int key);
        /// <summary>
        /// Returns the number of affected rows, as Entity Framework's SaveChanges does.
        /// </summary>
        int SaveChanges();
        bool CustomerContactExists(int key);
        CustomerContact Add(CustomerContact customerContact);
        CustomerContact Remove(CustomerContact customerContact);
        void Dispose(bool disposing);
        List<uspGetTickets_Result> uspGetTickets();
        List<ContactModeDto> GetContactsMode();
        bool Update(CustomerContact existingcontactinstance, CustomerContact newcontactinstance);
        void UpdateCustomerContactIntuitiveID(int ContactID, string Intcontactid, System.Guid Customerid);
    }
}
