/*
 * A FieldOption that also carries a count of due-date days.
 */
namespace Jalredex.TicketingSystem.API.Models
{
    public class FieldOptionEx : FieldOption
    {
        public int DueDateDays { get; set; }
    }
}
