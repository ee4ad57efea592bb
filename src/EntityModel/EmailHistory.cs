/*
 * One sent email tied to a ticket number: recipient, subject, body, attachments held in a single
 * string, sender and send time.
 */
using System;

namespace Jalredex.TicketingSystem.EntityModel
{
    public class EmailHistory
    {
        public int EmailHistoryId { get; set; }
        public string TicketNumber { get; set; }
        public string ToAddress { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string Attachments { get; set; }
        public string SentBy { get; set; }
        public DateTime SentDate { get; set; }
    }
}
