/*
 * QC issue lookup row, keyed by QCIssueID through EF's type-name-plus-Id convention.
 */
namespace Jalredex.TicketingSystem.EntityModel
{
    public class QCIssue
    {
        public int QCIssueID { get; set; }
        public string Name { get; set; }
        public bool IsSelected { get; set; }
        public bool? IsActive { get; set; }
    }
}
