/*
 * Input for a new ticket: contact, contact mode and ticket type ids, a verification flag and a
 * user name, with field descriptions nested in two string-keyed dictionaries.
 */
using System.Collections.Generic;

namespace Jalredex.TicketingSystem.API.Models
{
    public class NewTicketDto
    {
        public int CustomerContactId { get; set; }
        public int ContactModeId { get; set; }
        public int TicketTypeId { get; set; }
        public bool isVerifiedContact { get; set; }
        public string UserName { get; set; }
        public Dictionary<string, Dictionary<string, TicketFieldTypeDto>> Topics { get; set; }
    }
}
