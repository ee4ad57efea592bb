/*
 * A sales order summary: customer id, corporate name and contact, email, phone with extension,
 * tracking number, an optional ship date, bill-to and ship-to text, the model and a warranty flag.
 */
using System;

namespace Jalredex.TicketingSystem.API.Models
{
    public class SalesOrderDto
    {
        public string CustomerID { get; set; }
        public string CorporateName { get; set; }
        public string Contact { get; set; }
        public string CorporateEmail { get; set; }
        public string CorporatePhone { get; set; }
        public string CorporatePhoneExt { get; set; }
        public string TrackingNumber { get; set; }
        public DateTime? ShipDate { get; set; }
        public string BillTo { get; set; }
        public string ShipTo { get; set; }
        public string Model { get; set; }
        public bool IsWarranty { get; set; }
    }
}
