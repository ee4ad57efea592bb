/*
 * Holds one call's status for a user, keyed by CallId, with creation and update times.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Jalredex.TicketingSystem.EntityModel
{
    public class CallLog
    {
        [Key]
        public int CallId { get; set; }
        public int CallStatusId { get; set; }
        public string UserName { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
