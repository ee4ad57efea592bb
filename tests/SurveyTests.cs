/*
 * Covers survey links and answers. A survey row is written straight to the database, its link is
 * cut down to the token after the configured base URL, and the repository must resolve that token
 * back to the survey. Saving answers closes the survey, and a second save is refused.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Jalredex.TicketingSystem.API.Helper;
using Jalredex.TicketingSystem.API.Models;
using Jalredex.TicketingSystem.API.Repository;
using Jalredex.TicketingSystem.EntityModel;
using Xunit;

namespace Backend.Tests
{
    public class SurveyTests
    {
        private readonly ISurveyRepository _repository = new SurveyRepository();

        /// <summary>
        /// Cuts off the configured SurveyUrl prefix, so the link must start with it; with a base
        /// URL of 20 characters, the token is everything from index 20 on.
        /// </summary>
        private static string AddSurvey(string ticketNumber, string link)
        {
            using (var context = new Ralteto_DatabaseEntities())
            {
                context.Surveys.Add(new Survey { TicketNumber = ticketNumber, SurveyLink = link, isOpen = true });
                context.SaveChanges();
            }
            return link.Substring(ConfigurationManager.AppSettings["SurveyUrl"].Length);
        }

        [Fact]
        public void ChecksALinkSavesAnswersOnceAndReadsThemBack()
        {
            var token = AddSurvey("SRV-1", SurveyHelper.GetSurveyLinkByTicketNo("SRV-1"));
            // The token resolves to the survey of its ticket, which is still open.
            var survey = _repository.IsValidSurvey(token);
            Assert.Equal("SRV-1", survey.TicketNumber);
            Assert.True(survey.isOpen);

            var questions = _repository.GetSurveyQuestions().ToList();
            Assert.True(questions.Count > 1);
            var answers = questions.Select(q => new SurveyAnswerDto { SurveyId = survey.SurveyId, QuestionId = q.QuestionId, Answer = "5" }).ToList();
            Assert.Equal("Survey Results Saved Successfully", _repository.Save(answers));
            // Saving the answers is expected to close the survey.
            Assert.False(_repository.GetSurvey("SRV-1").isOpen);
            Assert.Equal(questions.Count, _repository.GetSurveyAnswer(survey.SurveyId).Count);

            Assert.Equal("Survey is already completed", _repository.Save(answers));
            // The refused second save leaves one stored answer per question.
            Assert.Equal(questions.Count, _repository.GetSurveyAnswer(survey.SurveyId).Count);
        }

        [Fact]
        public void ALinkWithoutTicketNumberIsFoundByTheLinkItself()
        {
            var token = AddSurvey("SRV-2", SurveyHelper.GetSurveyLink());
            // A link made without a ticket number is expected to be resolved by matching the
            // stored link itself.
            Assert.Equal("SRV-2", _repository.IsValidSurvey(token).TicketNumber);
        }

        [Fact]
        public void AnUndecryptableLinkGivesAnEmptySurvey()
        {
            var survey = _repository.IsValidSurvey("not-a-survey-token");
            // An unreadable token gives a default survey with id 0 and no ticket number, not null.
            Assert.Equal(0, survey.SurveyId);
            Assert.Null(survey.TicketNumber);
        }

        [Fact]
        public void AnswersWithoutASurveyAreRefused()
        {
            // Survey id 0 belongs to no survey, so the save is expected to report an error.
            Assert.Equal("Error Occurred", _repository.Save(new List<SurveyAnswerDto> { new SurveyAnswerDto { SurveyId = 0, QuestionId = 1, Answer = "1" } }));
        }
    }
}
