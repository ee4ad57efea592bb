/*
 * A ticket type option: an integer id, a name, a display name and a selected flag.
 */
namespace Jalredex.TicketingSystem.API.Models
{
    public class TicketTypeDto
    {
        public int TicketTypeID { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public bool Selected { get; set; }
    }
}
