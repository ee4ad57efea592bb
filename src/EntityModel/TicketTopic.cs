/*
 * Topic under a ticket type, linked by TicketTypeID. IsSelected and IsActive are nullable here,
 * unlike on TicketType.
 */
namespace Jalredex.TicketingSystem.EntityModel
{
    public class TicketTopic
    {
        public int TicketTopicID { get; set; }
        public int TicketTypeID { get; set; }
        public string Name { get; set; }
        public string KeyName { get; set; }
        public string Description { get; set; }
        public bool? IsSelected { get; set; }
        public bool? IsActive { get; set; }
    }
}
