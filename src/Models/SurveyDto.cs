/*
 * A survey id tied to a ticket number, with an isOpen flag.
 */
namespace Jalredex.TicketingSystem.API.Models
{
    public class SurveyDto
    {
        public int SurveyId { get; set; }
        public string TicketNumber { get; set; }
        public bool isOpen { get; set; }
    }
}
