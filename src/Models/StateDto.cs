/*
 * A selectable state: an integer id, a name and a selected flag.
 */
namespace Jalredex.TicketingSystem.API.Models
{
    public class StateDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool Selected { get; set; }
    }
}
