/*
 * A survey question id with its description, AnswerOption and OptionType, all as strings.
 */
namespace Jalredex.TicketingSystem.API.Models
{
    public class SurveyQuestionDto
    {
        public int QuestionId { get; set; }
        public string QuestionDescription { get; set; }
        public string AnswerOption { get; set; }
        public string OptionType { get; set; }
    }
}
