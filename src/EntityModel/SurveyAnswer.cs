/*
 * One answer text, tied by SurveyId and QuestionId to a survey question.
 */
namespace Jalredex.TicketingSystem.EntityModel
{
    public class SurveyAnswer
    {
        public int SurveyAnswerId { get; set; }
        public int SurveyId { get; set; }
        public int QuestionId { get; set; }
        public string Answer { get; set; }
    }
}
