/*
 * One activity entry: reference and type ids, the changed field with its old and new text, who
 * acted and an optional date.
 */
using System;

namespace Jalredex.TicketingSystem.API.Models
{
    public class ActivityDto
    {
        public int ActivityReferenceID { get; set; }
        public int ActivityTypeID { get; set; }
        public string ActivityField { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
        public string ActivityBy { get; set; }
        public DateTime? ActivityDate { get; set; }
    }
}
