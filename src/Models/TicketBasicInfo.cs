/*
 * Groups contact modes, ticket types and topics as sequences with two nested field maps,
 * troubleshootingTopicdetails and BadgeTopicdetails, shaped like NewTicketDto.Topics.
 */
using System.Collections.Generic;

namespace Jalredex.TicketingSystem.API.Models
{
    public class TicketBasicInfo
    {
        public IEnumerable<ContactModeDto> contactsMode { get; set; }
        public IEnumerable<TicketTypeDto> ticketsType { get; set; }
        public IEnumerable<TicketTopicDto> ticketTopics { get; set; }
        public Dictionary<string, Dictionary<string, TicketFieldTypeDto>> troubleshootingTopicdetails { get; set; }
        public Dictionary<string, Dictionary<string, TicketFieldTypeDto>> BadgeTopicdetails { get; set; }
    }
}
