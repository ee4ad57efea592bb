/*
 * One entry of a ticket's activity history: who changed which field, from what value to what
 * value. Email Subject, ToAddress, Body and Attachments share the row shape, and ActivityDate is
 * nullable.
 */
using System;

namespace Jalredex.TicketingSystem.EntityModel
{
    public class uspGetActivities_Result
    {
        public DateTime? ActivityDate { get; set; }
        public string ActivityBy { get; set; }
        public string ActivityField { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
        public string TicketNumber { get; set; }
        public string Subject { get; set; }
        public string ToAddress { get; set; }
        public string Body { get; set; }
        public string Attachments { get; set; }
    }
}
