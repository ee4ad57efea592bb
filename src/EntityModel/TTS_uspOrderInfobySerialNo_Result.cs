/*
 * Links a serial number to its sales order id and a nullable ship date.
 */
using System;

namespace Jalredex.TicketingSystem.EntityModel
{
    public class TTS_uspOrderInfobySerialNo_Result
    {
        public string SER_SerialNumber { get; set; }
        public string SOM_SalesOrderID { get; set; }
        public DateTime? SH_ShipDate { get; set; }
    }
}
