/*
 * One ticket field: ids for its field type, topic and details row, its key, control and display
 * names, its control and data type, and its value as text. It also holds a list header, three
 * flags and three option lists of FieldOption, FieldOptionEx and ListOption.
 */
using System.Collections.Generic;

namespace Jalredex.TicketingSystem.API.Models
{
    public class TicketFieldTypeDto
    {
        public int TicketFieldTypeID { get; set; }
        public int TicketTopicID { get; set; }
        public int TicketDetailsId { get; set; }
        public string KeyName { get; set; }
        public string ControlName { get; set; }
        public string DisplayName { get; set; }
        public string ControlType { get; set; }
        public string DataType { get; set; }
        public string Value { get; set; }
        public string ListHeader { get; set; }
        public bool IsDisabled { get; set; }
        public bool IsEnabledOnEscalate { get; set; }
        public bool IsRequired { get; set; }
        public List<FieldOption> Options { get; set; }
        public List<FieldOptionEx> OptionsEx { get; set; }
        public List<ListOption> ListValues { get; set; }
    }
}
