/*
 * Links a serial number to an order number, with an optional ship date.
 */
using System;

namespace Jalredex.TicketingSystem.API.Models
{
    public class SalesOrderbySerialNoDto
    {
        public string SerialNumber { get; set; }
        public string OrderNumber { get; set; }
        public DateTime? ShipDate { get; set; }
    }
}
