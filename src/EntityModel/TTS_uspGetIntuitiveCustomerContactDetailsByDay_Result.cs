/*
 * Result row shape for customer contacts by day: name, company, email, phone, customer id and
 * address fields. It has the same columns as TTS_uspGetIntuitiveCustomerContactDetails_Result but
 * is a separate type. The dates and UniqueContactID are nullable, so NULL columns can be held.
 */
using System;

namespace Jalredex.TicketingSystem.EntityModel
{
    public class TTS_uspGetIntuitiveCustomerContactDetailsByDay_Result
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CompanyName { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string CustomerID { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public DateTime? CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public Guid? UniqueContactID { get; set; }
    }
}
