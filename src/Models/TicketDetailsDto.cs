/*
 * One ticket as a whole: id, number, type and topic with their names, the contact mode and a
 * verification flag, and whether it is followed. Escalation, creation and update data are held as
 * strings. It also embeds a CustomerContactDto, lists related tickets as strings, and holds topic
 * fields in the same nested map as NewTicketDto.Topics.
 */
using System.Collections.Generic;

namespace Jalredex.TicketingSystem.API.Models
{
    public class TicketDetailsDto
    {
        public int TicketId { get; set; }
        public string TicketNumber { get; set; }
        public int TicketTypeId { get; set; }
        public string TicketTypeName { get; set; }
        public int TopicId { get; set; }
        public string TopicName { get; set; }
        public string TopicKeyName { get; set; }
        public int ContactModeId { get; set; }
        public bool isVerifiedContact { get; set; }
        public bool Following { get; set; }
        public string EscalateDate { get; set; }
        public string CreatedDate { get; set; }
        public string UpdatedBy { get; set; }
        public string UpdatedDate { get; set; }
        public CustomerContactDto CustomerContact { get; set; }
        public List<string> RelatedTickets { get; set; }
        public Dictionary<string, Dictionary<string, TicketFieldTypeDto>> Topics { get; set; }
    }
}
