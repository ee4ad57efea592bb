/*
 * One sync run's log row, keyed by SyncId. It holds the run's date and start time of day, a
 * nullable success flag, who created it and when, and nullable fields for the last update.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Jalredex.TicketingSystem.EntityModel
{
    public class CustomerContactSyncLog
    {
        [Key]
        public int SyncId { get; set; }
        public DateTime SyncDate { get; set; }
        public TimeSpan SyncStartTime { get; set; }
        public bool? isSuccess { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
