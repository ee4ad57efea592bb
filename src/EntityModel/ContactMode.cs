/*
 * A contact mode with its id, name and description, plus an IsSelected flag.
 */
namespace Jalredex.TicketingSystem.EntityModel
{
    public class ContactMode
    {
        public int ContactModeID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsSelected { get; set; }
    }
}
