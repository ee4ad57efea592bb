/*
 * Priority lookup row with a selection flag; DueDate is an int, not a date.
 */
namespace Jalredex.TicketingSystem.EntityModel
{
    public class TicketPriority
    {
        public int TicketPriorityID { get; set; }
        public string Name { get; set; }
        public bool IsSelected { get; set; }
        public int DueDate { get; set; }
    }
}
