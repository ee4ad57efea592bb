/*
 * Ticket type lookup row with a name, a description and a selection flag.
 */
namespace Jalredex.TicketingSystem.EntityModel
{
    public class TicketType
    {
        public int TicketTypeID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsSelected { get; set; }
    }
}
