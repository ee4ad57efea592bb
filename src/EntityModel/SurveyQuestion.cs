/*
 * Survey question with its answer options. [Key] is set because QuestionId does not match the
 * SurveyQuestionId naming.
 */
using System.ComponentModel.DataAnnotations;

namespace Jalredex.TicketingSystem.EntityModel
{
    public class SurveyQuestion
    {
        [Key]
        public int QuestionId { get; set; }
        public string QuestionDescription { get; set; }
        public string AnswerOption { get; set; }
        public string OptionType { get; set; }
    }
}
