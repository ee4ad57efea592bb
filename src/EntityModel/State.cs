/*
 * State lookup row keyed by Id, with a selection flag.
 */
namespace Jalredex.TicketingSystem.EntityModel
{
    public class State
    {
        public int Id { get; set; }
        public string StateName { get; set; }
        public bool IsSelected { get; set; }
    }
}
