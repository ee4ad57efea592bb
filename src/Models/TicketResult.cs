/*
 * A ticket's id, topic id and number, with EscalateTo and Notes as text.
 */
namespace Jalredex.TicketingSystem.API.Models
{
    public class TicketResult
    {
        public int TicketID { get; set; }
        public int TicketTopicId { get; set; }
        public string TicketNumber { get; set; }
        public string EscalateTo { get; set; }
        public string Notes { get; set; }
    }
}
