/*
 * Checks customer contact storage through the OData repository and controller, and the contact
 * lookup by phone number: adding, finding by id or by a sample contact, setting the ERP
 * identifiers, auditing updates and removing. Every contact is built by NewContact, whose email
 * and city derive from the company name, so lookups by those fields can tell contacts apart in the
 * shared test database.
 */
using System;
using System.Linq;
using Jalredex.TicketingSystem.API.Controllers;
using Jalredex.TicketingSystem.API.Repository;
using Jalredex.TicketingSystem.EntityModel;
using Xunit;

namespace Backend.Tests
{
    public class ContactTests
    {
        /// <summary>
        /// Builds an unsaved contact from a company name C: the email is lower-cased C plus a fixed
        /// domain, and the city is C followed by " City".
        /// </summary>
        private static CustomerContact NewContact(string company, string phone)
        {
            return new CustomerContact
            {
                CompanyName = company,
                ContactFirstName = "Dana",
                ContactLastName = "Lee",
                Email = company.ToLower() + "@example.com",
                PhoneNumber = phone,
                City = company + " City",
                CreatedBy = "agent1"
            };
        }

        [Fact]
        public void FindsTheContactsOfACallersNumber()
        {
            var repository = new OdataRepository();
            repository.Add(NewContact("PhoneCo", "555-0101"));
            repository.Add(NewContact("PhoneCo Two", "555-0101"));
            // Both contacts share one phone number, so once saved the lookup is expected to return
            // both of them.
            repository.SaveChanges();

            var contacts = new ContactRepository().GetContactsByPhoneNo("555-0101");
            Assert.Equal(2, contacts.Count);
            Assert.Contains(contacts, x => x.CompanyName == "PhoneCo Two");
        }

        [Fact]
        public void AddsFindsMatchesSavesAndRemovesContacts()
        {
            var controller = new OdataController();
            // The controller's Add is used with no SaveChanges call, and a separate repository is
            // then expected to see the contact.
            var contact = controller.Add(NewContact("Acme", "555-0199"));
            controller.Add(NewContact("Other", "555-0198"));
            var repository = new OdataRepository();

            Assert.True(repository.CustomerContactExists(contact.CustomerContactID));
            Assert.Equal("Acme", repository.CustomerContacts(contact.CustomerContactID).CompanyName);
            Assert.Contains(repository.CustomerContacts(), x => x.CustomerContactID == contact.CustomerContactID);

            var probe = NewContact("No Match", "000");
            // Most fields are given values no stored contact has, and the city is set to that of
            // the contact just added; the test expects that contact to be the only match.
            probe.PhoneExt = probe.Phone2 = probe.PhoneExt2 = probe.State = probe.Zip = probe.Country = "none";
            probe.City = "Acme City";
            var matches = repository.CustomerContacts(probe).ToList();
            Assert.Equal(contact.CustomerContactID, matches.Single().CustomerContactID);

            var erpContactId = Guid.NewGuid();
            repository.UpdateCustomerContactIntuitiveID(contact.CustomerContactID, "C-9001", erpContactId);
            // The identifiers are read back through a new repository instance, so the update is
            // expected to have been persisted.
            var stored = new OdataRepository().CustomerContacts(contact.CustomerContactID);
            Assert.Equal("C-9001", stored.ExternalCustomerID);
            Assert.Equal(erpContactId, stored.ExternalContactID);

            // Removal goes through the controller and is checked through another fresh repository.
            controller.Remove(contact.CustomerContactID);
            Assert.False(new OdataRepository().CustomerContactExists(contact.CustomerContactID));
        }

        [Fact]
        public void AuditsOnlyTheFieldsThatReallyChanged()
        {
            var repository = new OdataRepository();
            var contact = repository.Add(NewContact("Audit Co", "555-0150"));
            repository.SaveChanges();
            // The company name differs only in case, the phone number really changes, and the city
            // is cleared.
            var changed = NewContact("AUDIT CO", "555-0151");
            changed.CustomerContactID = contact.CustomerContactID;
            changed.City = null;

            Assert.True(repository.Update(contact, changed));
            // Exactly one activity row of type 1 is expected for this contact after the update.
            Assert.Equal(1L, Db.Count("SELECT count(*) FROM \"dbo\".\"ActivityLog\" WHERE \"ActivityReferenceID\" = @p0 AND \"ActivityTypeID\" = 1", contact.CustomerContactID));
            // Values equal to the stored ones are expected to report no change.
            Assert.False(repository.Update(contact, NewContact("Audit Co", "555-0150")));
        }

        [Fact]
        public void ListsContactModesAndTickets()
        {
            var repository = new OdataRepository();
            // The seed must hold more than one contact mode; the ticket listing only has to return
            // something non-null.
            Assert.True(repository.GetContactsMode().Count > 1);
            Assert.NotNull(repository.uspGetTickets());
        }
    }
}
