/*
 * One logged exception: user, exception type and message, stack trace and application URL, with
 * two timestamps, ErrorDTM and OccurredOn.
 */
using System;

namespace Jalredex.TicketingSystem.EntityModel
{
    public class ErrorLog
    {
        public int ErrorLogId { get; set; }
        public DateTime ErrorDTM { get; set; }
        public string UserId { get; set; }
        public string ExceptionType { get; set; }
        public string ExceptionMsg { get; set; }
        public string StackTrace { get; set; }
        public string AppURL { get; set; }
        public DateTime OccurredOn { get; set; }
    }
}
