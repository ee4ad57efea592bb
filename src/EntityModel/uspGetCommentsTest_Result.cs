/*
 * Comment row from uspGetCommentsTest: the TicketComment columns without IsActive, plus the
 * ticket's TicketNumber. TicketID and UpdatedDate may be null.
 */
using System;

namespace Jalredex.TicketingSystem.EntityModel
{
    public class uspGetCommentsTest_Result
    {
        public int TicketCommentsID { get; set; }
        public int? TicketID { get; set; }
        public string TicketNumber { get; set; }
        public string Comments { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
