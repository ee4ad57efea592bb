/*
 * Definition of one dynamic field on a ticket topic: its display name, key, UI control and data
 * type. Flags mark it disabled, required or enabled on escalation. IsActive and UpdatedDate are
 * nullable, while IsSelected is a plain bool.
 */
using System;

namespace Jalredex.TicketingSystem.EntityModel
{
    public class TicketFieldType
    {
        public int TicketFieldTypeID { get; set; }
        public int TicketTopicID { get; set; }
        public string FieldName { get; set; }
        public string KeyName { get; set; }
        public string ControlName { get; set; }
        public string ControlType { get; set; }
        public string DataType { get; set; }
        public bool IsDisabled { get; set; }
        public bool IsEnabledOnEscalate { get; set; }
        public bool IsRequired { get; set; }
        public bool IsSelected { get; set; }
        public bool? IsActive { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
