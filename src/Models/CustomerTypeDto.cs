/*
 * A customer type option: a name, a value and a Seleted flag.
 */
namespace Jalredex.TicketingSystem.API.Models
{
    public class CustomerTypeDto
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public bool Seleted { get; set; }
    }
}
