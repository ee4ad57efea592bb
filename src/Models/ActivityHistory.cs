/*
 * One history line for a ticket number: the field, the actor, an optional date and the content as
 * text.
 */
using System;

namespace Jalredex.TicketingSystem.API.Models
{
    public class ActivityHistory
    {
        public string TicketNumber { get; set; }
        public string ActivityField { get; set; }
        public string ActivityBy { get; set; }
        public DateTime? ActivityDate { get; set; }
        public string ActivityContent { get; set; }
    }
}
