/*
 * A user following a ticket by number, with an IsActive flag.
 */
namespace Jalredex.TicketingSystem.EntityModel
{
    public class Following
    {
        public int FollowingId { get; set; }
        public string TicketNumber { get; set; }
        public string FollowedBy { get; set; }
        public bool IsActive { get; set; }
    }
}
