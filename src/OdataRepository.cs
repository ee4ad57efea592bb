/*
 * Serves customer contact reads and writes over one Ralteto_DatabaseEntities context, created per
 * repository instance and shared by every method except uspGetTickets, which opens its own. Add
 * and Remove only stage changes in that context; nothing reaches the database until SaveChanges or
 * UpdateCustomerContactIntuitiveID, which saves all pending changes. Update does not alter the
 * stored contact: it compares an existing and a new instance field by field and hands the
 * differences to AuditRepository as activity rows. Dispose releases the shared context, so it must
 * be the last call.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Jalredex.TicketingSystem.API.Models;
using Jalredex.TicketingSystem.API.Helper;
using Jalredex.TicketingSystem.EntityModel;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace Jalredex.TicketingSystem.API.Repository
{
    public class OdataRepository : IOdataRepository
    {
        /// <summary>
        /// Tracks every entity loaded or staged through this instance; it lives as long as the
        /// repository and ends in Dispose.
        /// </summary>
        readonly Ralteto_DatabaseEntities _jalredexDb;
        public OdataRepository()
        {
            _jalredexDb = new Ralteto_DatabaseEntities();
            // With validation on save switched off, SaveChanges writes entities without running
            // EF's entity validation first.
            _jalredexDb.Configuration.ValidateOnSaveEnabled = false;
        }

        public DbSet<CustomerContact> CustomerContacts()
        {
            // Hands out the live set, so callers can query it or stage changes that the next
            // SaveChanges here will write.
            return _jalredexDb.CustomerContacts;
        }
      
        public CustomerContact CustomerContacts(int key)
        {
            // Find returns an entity already tracked by this context without a query, otherwise
            // loads it by primary key; it yields null when no contact has that key.
            return _jalredexDb.CustomerContacts.Find(key);
        }
        

        public IQueryable<CustomerContact> CustomerContacts(CustomerContact CustomerContact)
        {
             // The conditions are joined by OR, so one equal field is enough: a contact sharing
             // only the sample's Zip is returned. The query is deferred and runs on enumeration,
             // which needs the shared context still alive.
             return  (from i in _jalredexDb.CustomerContacts
                    where i.CompanyName == CustomerContact.CompanyName ||
                          i.Email == CustomerContact.Email ||
                          i.PhoneNumber == CustomerContact.PhoneNumber ||
                          i.PhoneExt == CustomerContact.PhoneExt ||
                          i.Phone2 == CustomerContact.Phone2 ||
                          i.PhoneExt2 == CustomerContact.PhoneExt2 ||
                          i.City == CustomerContact.City ||
                          i.State == CustomerContact.State ||
                          i.Zip == CustomerContact.Zip ||
                          i.Country == CustomerContact.Country
                    select i);
        }

        public int SaveChanges()
        {
            // Writes every change pending in the shared context, from Add, Remove or edits to
            // tracked contacts, and returns the count EF reports for the entries written.
            return _jalredexDb.SaveChanges();
        }


        public CustomerContact Add(CustomerContact customerContact)
        {
            // Only marks the contact as Added; it is written on the next SaveChanges.
            return _jalredexDb.CustomerContacts.Add(customerContact);
        }

        public CustomerContact Remove(CustomerContact customerContact)
        {
            // Only marks the contact as Deleted for the next SaveChanges; the contact must be
            // tracked by this same context.
            return _jalredexDb.CustomerContacts.Remove(customerContact);
        }

        public bool CustomerContactExists(int key)
        {
            // The count runs in the database, so a contact staged with Add but not yet saved is
            // not found.
            return _jalredexDb.CustomerContacts.Count(e => e.CustomerContactID == key) > 0;
        }

        public List<uspGetTickets_Result> uspGetTickets()
        {
            // A separate short-lived context is used here; ToList inside the using reads all rows
            // before that context is disposed, since the stored procedure result cannot be
            // enumerated afterwards.
            using (var  db = new Ralteto_DatabaseEntities())
            {
                return db.uspGetTickets().ToList();
            }
        }

        public void Dispose(bool disposing)
        {
            // After this, every method that uses the shared context fails, as EF rejects calls on
            // a disposed context.
            _jalredexDb.Dispose();
        }


        public List<ContactModeDto> GetContactsMode()
        {
            // The projection runs in the database and ToList materialises the rows, so the DTOs
            // stay usable after the context is disposed.
            return _jalredexDb.ContactModes.Select(x => new ContactModeDto
            {
                ContactModeId = x.ContactModeID,
                Name = x.Name,
                Selected = x.IsSelected
            }).ToList();
          
        }

        /// <summary>
        /// Checks twelve fields of newcontactinstance against existingcontactinstance and builds
        /// one ContactUpdate activity per difference. A field counts only when the new value is
        /// non-empty and differs ignoring case: existing City "austin" and new "Austin" log
        /// nothing, and a new City left empty is skipped, so clearing a field is never logged.
        /// Neither instance is copied onto the other or saved here.
        /// </summary>
        public bool Update(CustomerContact existingcontactinstance, CustomerContact newcontactinstance)
        {
            List<ActivityDataTest> list = new List<ActivityDataTest>();
            bool updateStatus = false;
            if (!string.IsNullOrEmpty(newcontactinstance.CompanyName) && !string.Equals(existingcontactinstance.CompanyName, newcontactinstance.CompanyName, StringComparison.OrdinalIgnoreCase))
            {
                list.Add(AuditHelper.AuditLog(newcontactinstance, "CompanyName", existingcontactinstance.CompanyName, newcontactinstance.CompanyName, (byte)ActivityType.ContactUpdate));
            }
            if (!string.IsNullOrEmpty(newcontactinstance.ContactFirstName) && !string.Equals(existingcontactinstance.ContactFirstName, newcontactinstance.ContactFirstName, StringComparison.OrdinalIgnoreCase))
            {
                list.Add(AuditHelper.AuditLog(newcontactinstance, "ContactFirstName", existingcontactinstance.ContactFirstName, newcontactinstance.ContactFirstName, (byte)ActivityType.ContactUpdate));
            }
            if (!string.IsNullOrEmpty(newcontactinstance.ContactLastName) && !string.Equals(existingcontactinstance.ContactLastName, newcontactinstance.ContactLastName, StringComparison.OrdinalIgnoreCase))
            {
                list.Add(AuditHelper.AuditLog(newcontactinstance, "ContactLastName", existingcontactinstance.ContactLastName, newcontactinstance.ContactLastName, (byte)ActivityType.ContactUpdate));
            }
            if (!string.IsNullOrEmpty(newcontactinstance.Email) && !string.Equals(existingcontactinstance.Email, newcontactinstance.Email, StringComparison.OrdinalIgnoreCase))
            {
                list.Add(AuditHelper.AuditLog(newcontactinstance, "Email", existingcontactinstance.Email, newcontactinstance.Email, (byte)ActivityType.ContactUpdate));
            }
            if (!string.IsNullOrEmpty(newcontactinstance.PhoneNumber) && !string.Equals(existingcontactinstance.PhoneNumber, newcontactinstance.PhoneNumber, StringComparison.OrdinalIgnoreCase))
            {
                list.Add(AuditHelper.AuditLog(newcontactinstance, "PhoneNumber", existingcontactinstance.PhoneNumber, newcontactinstance.PhoneNumber, (byte)ActivityType.ContactUpdate));
            }
            if (!string.IsNullOrEmpty(newcontactinstance.PhoneExt) && !string.Equals(existingcontactinstance.PhoneExt, newcontactinstance.PhoneExt, StringComparison.OrdinalIgnoreCase))
            {
                list.Add(AuditHelper.AuditLog(newcontactinstance, "PhoneExt", existingcontactinstance.PhoneExt, newcontactinstance.PhoneExt, (byte)ActivityType.ContactUpdate));
            }
            if (!string.IsNullOrEmpty(newcontactinstance.Phone2) && !string.Equals(existingcontactinstance.Phone2, newcontactinstance.Phone2, StringComparison.OrdinalIgnoreCase))
            {
                list.Add(AuditHelper.AuditLog(newcontactinstance, "Phone2", existingcontactinstance.Phone2, newcontactinstance.Phone2, (byte)ActivityType.ContactUpdate));
            }
            if (!string.IsNullOrEmpty(newcontactinstance.PhoneExt2) && !string.Equals(existingcontactinstance.PhoneExt2, newcontactinstance.PhoneExt2, StringComparison.OrdinalIgnoreCase))
            {
                list.Add(AuditHelper.AuditLog(newcontactinstance, "PhoneExt2", existingcontactinstance.PhoneExt2, newcontactinstance.PhoneExt2, (byte)ActivityType.ContactUpdate));
            }
            if (!string.IsNullOrEmpty(newcontactinstance.City) && !string.Equals(existingcontactinstance.City, newcontactinstance.City, StringComparison.OrdinalIgnoreCase))
            {
                list.Add(AuditHelper.AuditLog(newcontactinstance, "City", existingcontactinstance.City, newcontactinstance.City, (byte)ActivityType.ContactUpdate));
            }
            if (!string.IsNullOrEmpty(newcontactinstance.State) && !string.Equals(existingcontactinstance.State, newcontactinstance.State, StringComparison.OrdinalIgnoreCase))
            {
                list.Add(AuditHelper.AuditLog(newcontactinstance, "State", existingcontactinstance.State, newcontactinstance.State, (byte)ActivityType.ContactUpdate));
            }
            if (!string.IsNullOrEmpty(newcontactinstance.Country) && !string.Equals(existingcontactinstance.Country, newcontactinstance.Country, StringComparison.OrdinalIgnoreCase))
            {
                list.Add(AuditHelper.AuditLog(newcontactinstance, "Country", existingcontactinstance.Country, newcontactinstance.Country, (byte)ActivityType.ContactUpdate));
            }
            if (!string.IsNullOrEmpty(newcontactinstance.Zip) && !string.Equals(existingcontactinstance.Zip, newcontactinstance.Zip, StringComparison.OrdinalIgnoreCase))
            {
                list.Add(AuditHelper.AuditLog(newcontactinstance, "Zip", existingcontactinstance.Zip, newcontactinstance.Zip, (byte)ActivityType.ContactUpdate));
            }
            // With no differences nothing is written and false is returned; otherwise the result
            // is whatever InsertMultipleActivity reports, passing the new instance's CreatedBy and
            // CustomerContactID.
            if (list.Count > 0)
            {
                AuditRepository auditRepository = new AuditRepository();
                updateStatus = auditRepository.InsertMultipleActivity(list, newcontactinstance.CreatedBy, newcontactinstance.CustomerContactID);
            }
            return updateStatus;
        }

        public void UpdateCustomerContactIntuitiveID(int contactId, string externalCustomerId, Guid externalContactId)
        {
            // contactId must match an existing contact: FirstOrDefault gives null otherwise and
            // the assignments below then throw.
            var contactinstance = _jalredexDb.CustomerContacts.Where(x => x.CustomerContactID== contactId).FirstOrDefault();
            contactinstance.ExternalCustomerID = externalCustomerId;
            contactinstance.ExternalContactID = externalContactId;
            _jalredexDb.CustomerContacts.Attach(contactinstance);
            var entityEntry = _jalredexDb.Entry(contactinstance);
            // Marking a property modified snapshots the current values as the original ones, so
            // change tracking no longer sees the assignments: both ids are marked for the UPDATE.
            entityEntry.Property(e => e.ExternalCustomerID).IsModified = true;
            entityEntry.Property(e => e.ExternalContactID).IsModified = true;
            // This SaveChanges also writes anything else pending in the shared context, such as
            // contacts staged earlier with Add or Remove.
            _jalredexDb.SaveChanges();
        }

    }
}
