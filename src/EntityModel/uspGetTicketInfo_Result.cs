/*
 * Summary row from uspGetTicketInfo for one ticket number: topic, contact name and email, notes,
 * survey link and creator, all as strings besides TicketID.
 */
namespace Jalredex.TicketingSystem.EntityModel
{
    public class uspGetTicketInfo_Result
    {
        public int TicketID { get; set; }
        public string TicketNumber { get; set; }
        public string TicketTopic { get; set; }
        public string ContactFirstName { get; set; }
        public string ContactLastName { get; set; }
        public string Email { get; set; }
        public string Notes { get; set; }
        public string SurveyLink { get; set; }
        public string CreatedBy { get; set; }
    }
}
