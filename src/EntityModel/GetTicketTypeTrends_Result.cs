/*
 * A row counting the tickets of one type on one date.
 */
using System;

namespace Jalredex.TicketingSystem.EntityModel
{
    public class GetTicketTypeTrends_Result
    {
        public string TicketTypeName { get; set; }
        public DateTime TicketDate { get; set; }
        public int TicketCount { get; set; }
    }
}
