/*
 * One choice in a list; YearHelper fills both Id and Name with the same year.
 */
namespace Jalredex.TicketingSystem.API.Models
{
    public class FieldOption
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool Selected { get; set; }
    }
}
