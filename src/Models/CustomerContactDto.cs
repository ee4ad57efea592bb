/*
 * A customer contact with its company, first and last name, email, two phone numbers each with its
 * own extension, and city, state, postal code and country. Besides the integer key it holds two
 * customer id strings. The Guid and both dates are nullable and may be absent. TicketDetailsDto
 * embeds it.
 */
using System;

namespace Jalredex.TicketingSystem.API.Models
{
    public class CustomerContactDto
    {
        public int CustomerContactID { get; set; }
        public string CustomerID { get; set; }
        public string ExternalCustomerID { get; set; }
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
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public Guid? UniqueContactID { get; set; }
        public DateTime? CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
