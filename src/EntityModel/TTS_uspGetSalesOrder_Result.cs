/*
 * Result row from a sales-order lookup: customer fields prefixed CUS_, contact, email and phone,
 * bill-to and ship-to, model, and the shipment fields ST_TrackingNumber and SH_ShipDate.
 * SH_ShipDate is nullable, so a row without a ship date can still be held.
 */
using System;

namespace Jalredex.TicketingSystem.EntityModel
{
    public class TTS_uspGetSalesOrder_Result
    {
        public string CUS_CustomerID { get; set; }
        public string CUS_CorpName { get; set; }
        public string CUS_CorpPhone { get; set; }
        public string CUS_CorpPhoneExt { get; set; }
        public string Contact { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string BillTo { get; set; }
        public string ShipTo { get; set; }
        public string Model { get; set; }
        public string ST_TrackingNumber { get; set; }
        public DateTime? SH_ShipDate { get; set; }
    }
}
