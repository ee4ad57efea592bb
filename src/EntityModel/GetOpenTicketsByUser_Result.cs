/*
 * A row with an open-ticket count for one user name.
 */
namespace Jalredex.TicketingSystem.EntityModel
{
    public class GetOpenTicketsByUser_Result
    {
        public string UserName { get; set; }
        public int TicketCount { get; set; }
    }
}
