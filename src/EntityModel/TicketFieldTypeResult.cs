/*
 * A field's stored value joined with its key and name, identified by TicketDetailsId and
 * TicketFieldTypeID.
 */
namespace Jalredex.TicketingSystem.EntityModel
{
    public class TicketFieldTypeResult
    {
        public int TicketDetailsId { get; set; }
        public int TicketFieldTypeID { get; set; }
        public string KeyName { get; set; }
        public string FieldName { get; set; }
        public string FieldValue { get; set; }
    }
}
