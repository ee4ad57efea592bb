/*
 * A row with an open-ticket count for one status name.
 */
namespace Jalredex.TicketingSystem.EntityModel
{
    public class GetOpenTicketStatus_Result
    {
        public string StatusName { get; set; }
        public int TicketCount { get; set; }
    }
}
