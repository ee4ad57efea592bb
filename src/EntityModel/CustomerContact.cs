/*
 * A customer contact: company, the person's name, email, two phone numbers each with its own
 * extension, and city, state, zip and country. The external customer id is free text, while the
 * external contact id is a nullable Guid, so a contact can have no external contact id.
 */
using System;

namespace Jalredex.TicketingSystem.EntityModel
{
    public class CustomerContact
    {
        public int CustomerContactID { get; set; }
        public string CompanyName { get; set; }
        public string ContactFirstName { get; set; }
        public string ContactLastName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string PhoneExt { get; set; }
        public string Phone2 { get; set; }
        public string PhoneExt2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }
        public string ExternalCustomerID { get; set; }
        public Guid? ExternalContactID { get; set; }
        public string CreatedBy { get; set; }
    }
}
