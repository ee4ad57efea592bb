/*
 * Serves survey questions, checks a survey link, stores posted answers, and reads back a survey by
 * ticket number or its answers by survey id. Each call is handed to one SurveyRepository.
 */
using System.Collections.Generic;
using System.Web.Http;
using Jalredex.TicketingSystem.API.Models;
using Jalredex.TicketingSystem.API.Repository;

namespace Jalredex.TicketingSystem.API.Controllers
{
    public class SurveyController : ApiController
    {
        readonly ISurveyRepository _surveyRepository = new SurveyRepository();

        [HttpGet]
        public IEnumerable<SurveyQuestionDto> GetSurveyQuestions()
        {
            return _surveyRepository.GetSurveyQuestions();
        }

        [HttpGet]
        public SurveyDto IsValidSurvey(string surveyLink)
        {
            return _surveyRepository.IsValidSurvey(surveyLink);
        }

        /// <summary>
        /// The answers arrive as one JSON array and are handed over together; the string result
        /// comes from the repository.
        /// </summary>
        [HttpPost]
        public string Save([FromBody] List<SurveyAnswerDto> surveyAnswers)
        {
            return _surveyRepository.Save(surveyAnswers);
        }

        [HttpGet]
        public List<SurveyAnswerDto> GetSurveyAnswer(int surveyId)
        {
            return _surveyRepository.GetSurveyAnswer(surveyId);
        }

        [HttpGet]
        public SurveyDto GetSurvey(string ticketNo)
        {
            return _surveyRepository.GetSurvey(ticketNo);
        }
    }
}
