/*
 * A topic under a ticket type id with a name, key name and description; Selected is nullable,
 * while IsActive is not.
 */
namespace Jalredex.TicketingSystem.API.Models
{
    public class TicketTopicDto
    {
        public int TicketTopicID { get; set; }
        public int TicketTypeID { get; set; }
        public string Name { get; set; }
        public string KeyName { get; set; }
        public string Description { get; set; }
        public bool? Selected { get; set; }
        public bool IsActive { get; set; }
    }
}
