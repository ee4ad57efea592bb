/*
 * Reads and writes customer-survey data through an Entity Framework context, with each query
 * opening and disposing its own context. IsValidSurvey decrypts a survey link and finds the survey
 * either by the ticket number after the last '#' in the decrypted text or by matching the raw link
 * against stored links. Save stores answers only while the survey is still open, then closes it.
 * GetSurveyAnswer reads the stored answers back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalredex.TicketingSystem.API.Helper;
using Jalredex.TicketingSystem.API.Models;
using Jalredex.TicketingSystem.EntityModel;

namespace Jalredex.TicketingSystem.API.Repository
{
    public class SurveyRepository : ISurveyRepository
    {
        public IEnumerable<SurveyQuestionDto> GetSurveyQuestions()
        {

            using (var context = new Ralteto_DatabaseEntities())
            {

                // ToList runs the query while the context is still alive, so callers get loaded
                // objects rather than a query over a disposed context.
                return context.SurveyQuestions
                   .Select(x => new SurveyQuestionDto
                   {
                       QuestionId = x.QuestionId,
                       QuestionDescription = x.QuestionDescription,
                       AnswerOption = x.AnswerOption,
                       OptionType = x.OptionType
                   })
                    .ToList();

            }
        }

        public SurveyDto IsValidSurvey(string surveyLink)
        {
            // This empty DTO is returned only when decryption or lookup throws; a lookup that
            // finds nothing returns null instead.
            var resultDTO = new SurveyDto();
            try
            {

                var result = EncryptionHelper.DecryptString(surveyLink);
                var response = result.Split(new char[] { '#' });
                // For example, decrypted text "abc#T123" splits into ["abc","T123"], so "T123" is
                // used as the ticket number.
                if (response.Length > 1)
                {

                    var ticketNumber = response.LastOrDefault();
                    resultDTO = GetSurvey(ticketNumber);
                }
                else if (response.Length == 1)
                {
                    // The still-encrypted link is passed here, not the decrypted text.
                    resultDTO = GetSurveyByLink(surveyLink);
                }
            }
            catch (Exception)
            {

            }
            return resultDTO;
        }


        public SurveyDto GetSurvey(string ticketNo)
        {

            using (var context = new Ralteto_DatabaseEntities())
            {
                // FirstOrDefault yields null when no survey has this ticket number.
                return context.Surveys.Where(x => x.TicketNumber == ticketNo)
                     .Select(x => new SurveyDto
                     {
                         isOpen = x.isOpen,
                         SurveyId = x.SurveyId,
                         TicketNumber = x.TicketNumber
                     }).FirstOrDefault();

            }
        }


        public SurveyDto GetSurveyByLink(string surveyLink)
        {

            using (var context = new Ralteto_DatabaseEntities())
            {
                // Contains gives a substring match, so the first survey whose stored link includes
                // this text wins.
                return context.Surveys.Where(x => x.SurveyLink.Contains(surveyLink))
                     .Select(x => new SurveyDto
                     {
                         isOpen = x.isOpen,
                         SurveyId = x.SurveyId,
                         TicketNumber = x.TicketNumber
                     }).FirstOrDefault();

            }
        }


        public string Save(List<SurveyAnswerDto> surveyAnswers)
        {
            string respMessage = "Error Occurred";
            // The survey id comes from the first answer, and answers for any other id are dropped
            // below; an empty list gives 0 and the error message.
            var surveyId = surveyAnswers.Select(x => x.SurveyId).FirstOrDefault();
            if (surveyId > 0)
            {
                var answers = surveyAnswers.Where(x => x.SurveyId == surveyId).Select(x => new SurveyAnswer
                {
                    SurveyId = x.SurveyId,
                    QuestionId = x.QuestionId,
                    Answer = x.Answer
                }).ToList();
                using (var context = new Ralteto_DatabaseEntities())
                {

                    // AddRange only stages the answers. SaveChanges runs only in the open branch,
                    // so answers for a missing or closed survey are discarded when the context is
                    // disposed.
                    context.SurveyAnswers.AddRange(answers);
                    var survey = context.Surveys.FirstOrDefault(x => x.SurveyId == surveyId);
                    if (survey != null)
                    {
                        if (survey.isOpen)
                        {
                            survey.isOpen = false;
                            // Only the UTC date is stored; the time of day is cut off.
                            survey.UpdatedDate = DateTime.UtcNow.Date;
                            context.SaveChanges();
                            respMessage = "Survey Results Saved Successfully";
                        }
                        else
                            respMessage = "Survey is already completed";
                    }
                }

            }

            // "Error Occurred" remains when the id is not positive or no survey has that id.
            return respMessage;

        }

        public List<SurveyAnswerDto> GetSurveyAnswer(int surveyId)
        {

            using (var context = new Ralteto_DatabaseEntities())
            {
                // An empty list is returned when the survey has no answers.
                return context.SurveyAnswers.Where(x => x.SurveyId == surveyId)
                   .Select(x => new SurveyAnswerDto
                   {
                       SurveyId = x.SurveyId,
                       QuestionId = x.QuestionId,
                       Answer = x.Answer
                   })
                    .ToList();

            }
        }

    }
}
