/*
 * A selectable contact mode: a numeric id, an internal name, a display name and a selected flag.
 */
namespace Jalredex.TicketingSystem.API.Models
{
    public class ContactModeDto
    {
        public int ContactModeId { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public bool Selected { get; set; }
    }
}
