/*
 * A priority option with a string id, a name, a selected flag and an integer DueDate.
 */
namespace Jalredex.TicketingSystem.API.Models
{
    public class TicketPriorityDto
    {
        public string TicketPriorityID { get; set; }
        public string Name { get; set; }
        public bool Selected { get; set; }
        public int DueDate { get; set; }
    }
}
