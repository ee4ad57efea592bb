/*
 * Ticket row keyed by TicketID. TicketHeaderID and TicketNumber are separate identifiers, IsActive
 * flags the row, and UpdatedDate may be null.
 */
using System;

namespace Jalredex.TicketingSystem.EntityModel
{
    public class Ticket
    {
        public int TicketID { get; set; }
        public int TicketHeaderID { get; set; }
        public string TicketNumber { get; set; }
        public string Notes { get; set; }
        public string EscalateTo { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public bool IsActive { get; set; }
    }
}
