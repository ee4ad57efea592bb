/*
 * One answer text for a question id within a survey id.
 */
namespace Jalredex.TicketingSystem.API.Models
{
    public class SurveyAnswerDto
    {
        public int SurveyId { get; set; }
        public int QuestionId { get; set; }
        public string Answer { get; set; }
    }
}
