/*
 * Declares survey operations: listing questions, checking a survey link, saving answers, and
 * reading answers by survey id or a survey by ticket number.
 */
using System.Collections.Generic;
using Jalredex.TicketingSystem.API.Models;

namespace Jalredex.TicketingSystem.API.Repository
{
    public interface ISurveyRepository
    {
        IEnumerable<SurveyQuestionDto> GetSurveyQuestions();
        SurveyDto IsValidSurvey(string surveyLink);
        string Save(List<SurveyAnswerDto> surveyAnswers);
        List<SurveyAnswerDto> GetSurveyAnswer(int surveyId);
        SurveyDto GetSurvey(string ticketNo);
    }
}
