/*
 * One comment with its id, an optional ticket id, the ticket number and the text; the created and
 * updated dates are strings, not DateTime.
 */
namespace Jalredex.TicketingSystem.API.Models
{
    public class CommentDto
    {
        public int TicketCommentsID { get; set; }
        public int? TicketID { get; set; }
        public string TicketNumber { get; set; }
        public string Comments { get; set; }
        public string CreatedBy { get; set; }
        public string CreatedDate { get; set; }
        public string UpdatedBy { get; set; }
        public string UpdatedDate { get; set; }
    }
}
