/*
 * Flat row describing one ticket in full. It holds the ticket ids and number, the type and topic
 * with their names and TopicKeyName, and the contact mode, priority and status ids. It also holds
 * notes, resolution, escalation target and date, due date, survey link and the isVerifiedContact
 * flag, along with the contact's company, customer ids, name, email and phone, and the created and
 * updated audit fields. TicketID, TicketHeaderID, TicketTopicID and every date are nullable, while
 * the type, contact mode, priority, status and contact ids are plain ints.
 */
using System;

namespace Jalredex.TicketingSystem.EntityModel
{
    public class uspGetTicketDetailsTest_Result
    {
        public int? TicketID { get; set; }
        public string TicketNumber { get; set; }
        public int? TicketHeaderID { get; set; }
        public int TicketTypeID { get; set; }
        public string TicketTypeName { get; set; }
        public int? TicketTopicID { get; set; }
        public string TicketTopic { get; set; }
        public string TopicKeyName { get; set; }
        public int ContactModeID { get; set; }
        public int TicketPriorityID { get; set; }
        public int TicketStatusID { get; set; }
        public string Notes { get; set; }
        public string Resolution { get; set; }
        public string EscalateTo { get; set; }
        public DateTime? EscalateDate { get; set; }
        public DateTime? DueDate { get; set; }
        public string SurveyLink { get; set; }
        public bool isVerifiedContact { get; set; }
        public int CustomerContactID { get; set; }
        public string CompanyName { get; set; }
        public string CustomerID { get; set; }
        public string ExternalCustomerID { get; set; }
        public string ContactFirstName { get; set; }
        public string ContactLastName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? CreatedDate { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
