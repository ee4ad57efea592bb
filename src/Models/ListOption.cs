/*
 * A list entry with a string id, a name, a value and a ticket details id.
 */
namespace Jalredex.TicketingSystem.API.Models
{
    public class ListOption
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public string TicketDetailsId { get; set; }
    }
}
