/*
 * Comment on a ticket. [Key] is needed because TicketCommentsID does not match TicketCommentId,
 * and UpdatedDate is nullable while CreatedDate is not.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Jalredex.TicketingSystem.EntityModel
{
    public class TicketComment
    {
        [Key]
        public int TicketCommentsID { get; set; }
        public int? TicketID { get; set; }
        public string Comments { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public bool IsActive { get; set; }
    }
}
