/*
 * Row of UspInsertTicket's TicketDetailsData table parameter: one field value per FieldTypeID
 * within a topic.
 */
namespace Jalredex.TicketingSystem.EntityModel
{
    public class TicketDetailsDataTest
    {
        public int TicketTopicID { get; set; }
        public int FieldTypeID { get; set; }
        public string Value { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
    }
}
