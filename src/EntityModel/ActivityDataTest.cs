/*
 * Holds one activity field change: a byte type id, the field name, and its old and new values.
 */
namespace Jalredex.TicketingSystem.EntityModel
{
    public class ActivityDataTest
    {
        public byte ActivityTypeID { get; set; }
        public string ActivityField { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
    }
}
