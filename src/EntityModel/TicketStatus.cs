/*
 * Ticket status lookup row with a selection flag for lists.
 */
namespace Jalredex.TicketingSystem.EntityModel
{
    public class TicketStatus
    {
        public int TicketStatusID { get; set; }
        public string Name { get; set; }
        public bool IsSelected { get; set; }
    }
}
