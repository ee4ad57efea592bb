/*
 * Row type for the Structured TicketData parameter of UspInsertTicket. It holds the ticket's
 * topic, priority, status, text fields, due date and survey link.
 */
using System;

namespace Jalredex.TicketingSystem.EntityModel
{
    public class TicketDataTest
    {
        public int TicketTopicID { get; set; }
        public int TicketPriorityID { get; set; }
        public int TicketStatusID { get; set; }
        public string Notes { get; set; }
        public string Resolution { get; set; }
        public string EscalateTo { get; set; }
        public DateTime DueDate { get; set; }
        public string SurveyLink { get; set; }
    }
}
