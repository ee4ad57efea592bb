/*
 * One line of the ticket list from uspGetTickets. Type, topic, status and priority come as display
 * names rather than ids, alongside company, contact, escalation target and creator. CreatedDate is
 * required, while DueDate may be null.
 */
using System;

namespace Jalredex.TicketingSystem.EntityModel
{
    public class uspGetTickets_Result
    {
        public int TicketID { get; set; }
        public string TicketNumber { get; set; }
        public string TicketTypeName { get; set; }
        public string TicketTopic { get; set; }
        public string TicketStatus { get; set; }
        public string TicketPriority { get; set; }
        public string CompanyName { get; set; }
        public string ContactName { get; set; }
        public string EscalateTo { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? DueDate { get; set; }
    }
}
