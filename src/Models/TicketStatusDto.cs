/*
 * A status option: a string id, a name and a selected flag.
 */
namespace Jalredex.TicketingSystem.API.Models
{
    public class TicketStatusDto
    {
        public string TicketStatusID { get; set; }
        public string Name { get; set; }
        public bool Selected { get; set; }
    }
}
