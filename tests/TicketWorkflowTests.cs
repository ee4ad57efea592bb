/*
 * End-to-end tests of what happens around tickets: attachments moved from a temporary upload
 * folder into the ticket's Docs folder, survey and escalation mails logged in the email history
 * and written to a Mail folder, knowledge base entries appended to a JSON-lines file, and activity
 * rows written on updates and comments. Effects done in the background are polled with
 * Db.Eventually, while the others are asserted at once. Some calls go through the web API client
 * instead of the repository.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Jalredex.TicketingSystem.API.Models;
using Jalredex.TicketingSystem.API.Repository;
using Jalredex.TicketingSystem.EntityModel;
using Newtonsoft.Json;
using Xunit;

namespace Backend.Tests
{
    public class TicketWorkflowTests
    {
        private readonly TicketRepository _repository = new TicketRepository();
        /// <summary>
        /// The knowledge base file sits under RUN_DIR, or under the current directory when that
        /// variable is unset.
        /// </summary>
        private static readonly string KbStore = Path.Combine(Environment.GetEnvironmentVariable("RUN_DIR") ?? ".", "kb-articles.jsonl");

        private static bool KbHas(string text)
        {
            // A plain text search over the whole file; each test makes its issue text unique with
            // a GUID, so entries from other runs cannot match.
            return File.Exists(KbStore) && File.ReadAllText(KbStore).Contains(text);
        }

        [Fact]
        public void AddsTicketsWithAttachmentSurveyMailKnowledgeBaseAndEscalation()
        {
            // Topic 0 of type 5 gets the survey, the knowledge base entry and the attachment, and
            // topic 1 gets the escalation.
            var first = TicketForm.Topic(5, 0);
            var second = TicketForm.Topic(5, 1);
            first["IsSurvey"].Value = "true";
            first["AddtoKnowledgeBase"].Value = "true";
            first["Issue"].Value = "Screen flickers " + Guid.NewGuid();
            first["Resolution"].Value = "Update the display driver";
            // Escalate holds the user name the ticket is escalated to.
            second["Escalate"].Value = "agent2";
            second["AddtoKnowledgeBase"].Value = "false";
            // Ticket ids start over with each fresh database, and a ticket's existing Docs folder is never replaced.
            var docs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Uploads", "Docs");
            if (Directory.Exists(docs))
                Directory.Delete(docs, true);
            // The file is placed in a temporary folder named after the topic's reference id, and
            // adding the ticket is expected to move it under the ticket's id.
            var tempFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Uploads", "Temp", first["ReferenceId"].Value);
            Directory.CreateDirectory(tempFolder);
            // The space in the file name is expected to turn into an underscore in the stored
            // attachment record.
            File.WriteAllText(Path.Combine(tempFolder, "photo 1.txt"), "attached");

            var results = TicketForm.Add(5, "agent1", first, second);
            Assert.Equal(2, results.Count);
            // Results are told apart by topic id rather than by their position in the list.
            var withAttachment = results.Single(x => x.TicketTopicId == 25);
            var escalated = results.Single(x => x.TicketTopicId == 26);

            // The file copy and the attachment row are written in the background, so both are
            // polled.
            Db.Eventually(() => File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Uploads", "Docs", withAttachment.TicketID.ToString(), "photo 1.txt")));
            Db.Eventually(() => Db.Count("SELECT count(*) FROM \"dbo\".\"TicketAttachment\" WHERE \"TicketID\" = @p0 AND \"Filename\" = 'photo_1.txt'", withAttachment.TicketID) == 1);
            // The survey mail is logged only for the ticket with IsSurvey set.
            Assert.Equal(1L, Db.Mails(withAttachment.TicketNumber, "terry@example.com", "Survey%"));
            Assert.Equal(0L, Db.Mails(escalated.TicketNumber, "terry@example.com", "Survey%"));
            // The survey mail is also expected as a file in the Mail folder under the base
            // directory.
            Assert.Contains(Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Mail")), f => File.ReadAllText(f).Contains("Survey for ticket " + withAttachment.TicketNumber));
            Assert.True(KbHas(first["Issue"].Value));
            // The escalation mail to the escalated user is sent in the background, so it is
            // polled.
            Db.Eventually(() => Db.Mails(escalated.TicketNumber, "agent2@example.com", "%escalated%") == 1);
        }

        [Fact]
        public void UpdatesATicketWithAuditFollowingEscalationKnowledgeBaseAndSurvey()
        {
            var number = TicketForm.Add(5, "agent1", TicketForm.Topic(5, 0))[0].TicketNumber;
            var ticket = _repository.GetTicketDetails(number, "agent1");
            var fields = ticket.Topics[ticket.TopicKeyName];
            // Moving to status 2 is expected to be logged as an activity with the old and new
            // status names.
            fields["TicketStatusID"].Value = "2";
            fields["Escalate"].Value = "agent2";
            fields["IsSurvey"].Value = "true";
            fields["AddtoKnowledgeBase"].Value = "true";
            fields["Issue"].Value = "No sound " + Guid.NewGuid();
            ticket.UpdatedBy = "agent1";

            // The update is sent as JSON through the web API, which answers with the text "true".
            var response = WebTests.Client.PostAsync("api/Ticket/UpdateTicket", new StringContent(JsonConvert.SerializeObject(ticket), Encoding.UTF8, "application/json")).Result;
            Assert.Equal("true", response.Content.ReadAsStringAsync().Result);

            var activities = _repository.GetTicketActivities(number).Activities;
            Assert.Contains(activities, x => x.OldValue == "Open" && x.NewValue == "In Progress");
            Assert.Contains(activities, x => x.NewValue == "agent2");
            Assert.Equal("2", _repository.GetTicketDetails(number, "agent1").Topics[ticket.TopicKeyName]["TicketStatusID"].Value);
            Assert.Equal(1L, Db.Mails(number, "agent2@example.com", "%escalated%"));
            // The escalation mail body is expected to hold a link ending in /ticket/ and the
            // ticket number.
            Assert.Equal(1L, Db.Count("SELECT count(*) FROM \"dbo\".\"EmailHistory\" WHERE \"ToAddress\" = 'agent2@example.com' AND \"Body\" LIKE @p0", "%/ticket/" + number + "\">%"));
            Assert.True(KbHas(fields["Issue"].Value));
            // Turning IsSurvey on during an update creates a survey for the ticket, and its mail
            // is polled for because it is sent in the background.
            Assert.Equal(number, new SurveyRepository().GetSurvey(number).TicketNumber);
            Db.Eventually(() => Db.Mails(number, "terry@example.com", "Survey%") == 1);
        }

        [Fact]
        public void AnUpdateWritesActivityOnlyForWhatChanged()
        {
            var number = TicketForm.Add(6, "agent1", TicketForm.Topic(6))[0].TicketNumber;
            var before = _repository.GetTicketActivities(number).Activities.Count;
            var ticket = _repository.GetTicketDetails(number, "agent1");
            ticket.UpdatedBy = "agent1";

            // Saving a ticket with no changed values is expected to add no activity rows.
            Assert.True(_repository.UpdateTicket(ticket, "http://127.0.0.1/ticket/" + number));
            Assert.Equal(before, _repository.GetTicketActivities(number).Activities.Count);

            // Clearing one field is expected to log an activity row whose new value is empty.
            ticket.Topics[ticket.TopicKeyName]["Model"].Value = string.Empty;
            Assert.True(_repository.UpdateTicket(ticket, "http://127.0.0.1/ticket/" + number));
            Assert.Contains(_repository.GetTicketActivities(number).Activities, x => x.ActivityField == "Model" && x.NewValue == string.Empty);
        }

        [Fact]
        public void CommentsAreAddedEditedAndDeletedWithMailsToTheOwner()
        {
            var result = TicketForm.Add(6, "agent1", TicketForm.Topic(6))[0];

            // SaveComments returns the new comment's id, which the edit and delete below use.
            var id = _repository.SaveComments(new CommentDto { TicketID = result.TicketID, Comments = "First look", CreatedBy = "agent2" });
            Assert.Equal("First look", _repository.GetTicketComments(result.TicketNumber).Single().Comments);
            // The ticket owner gets a mail for each comment change, and each one is sent in the
            // background.
            Db.Eventually(() => Db.Mails(result.TicketNumber, "agent1@example.com", "New comment%") == 1);

            Assert.True(_repository.UpdateComments(new CommentDto { TicketCommentsID = id, TicketID = result.TicketID, Comments = "Second look", UpdatedBy = "agent2" }));
            Assert.Equal("Second look", _repository.GetTicketComments(result.TicketNumber).Single().Comments);
            Db.Eventually(() => Db.Mails(result.TicketNumber, "agent1@example.com", "Comment edited%") == 1);

            Assert.True(_repository.DeleteComment(id, "agent2"));
            Assert.Empty(_repository.GetTicketComments(result.TicketNumber));
            Db.Eventually(() => Db.Mails(result.TicketNumber, "agent1@example.com", "Comment deleted%") == 1);
            // An activity row for the comment field carrying the first text is expected in the
            // ticket history.
            Assert.Contains(_repository.GetTicketActivities(result.TicketNumber).Activities, x => x.ActivityField == "Comment" && x.NewValue == "First look");
        }

        [Fact]
        public void ACommentOnAnEscalatedTicketMailsTheEscalatedUserAndTheFollowers()
        {
            var topic = TicketForm.Topic(6);
            topic["Escalate"].Value = "agent2";
            var result = TicketForm.Add(6, "agent1", topic)[0];
            using (var context = new Ralteto_DatabaseEntities())
            {
                context.Followings.Add(new Following { TicketNumber = result.TicketNumber, FollowedBy = "supervisor", IsActive = true });
                context.SaveChanges();
            }

            _repository.SaveComments(new CommentDto { TicketID = result.TicketID, Comments = "Looking", CreatedBy = "agent1" });
            Db.Eventually(() => Db.Mails(result.TicketNumber, "agent2@example.com", "New comment%") == 1);
            Assert.Equal(1L, Db.Mails(result.TicketNumber, "supervisor@example.com", "New comment%"));
            // The commenter is the ticket owner here and gets no mail, while the escalated user
            // and the follower each get one.
            Assert.Equal(0L, Db.Mails(result.TicketNumber, "agent1@example.com", "New comment%"));
        }

        [Fact]
        public void InsertsAnActivityAndListsItWithTheFollowings()
        {
            var number = TicketForm.Add(6, "agent1", TicketForm.Topic(6))[0].TicketNumber;
            var ticket = _repository.GetTicketDetails(number, "agent1");
            // An activity inserted directly must show up in the ticket history with its field, new
            // value and author.
            Assert.True(_repository.InsertActivity(new ActivityDto { ActivityReferenceID = ticket.TicketId, ActivityTypeID = 2, ActivityField = "Notes", OldValue = "a", NewValue = "b", ActivityBy = "agent1" }));

            var history = _repository.GetTicketActivities(number);
            Assert.Contains(history.Activities, x => x.ActivityField == "Notes" && x.NewValue == "b" && x.ActivityBy == "agent1");
            // Followings come back as a non-null list even though no one follows this ticket.
            Assert.NotNull(history.Followings);
        }

        [Fact]
        public void LogsAndListsTheEmailHistory()
        {
            var repository = new NotificationRepository();
            repository.logEmailHistory(new EmailHistory { TicketNumber = "HIST-1", ToAddress = "a@example.com", Subject = "Logged", Body = "b", SentBy = "agent1", SentDate = DateTime.UtcNow });
            repository.logEmailHistory(new EmailHistory { TicketNumber = "HIST-1", ToAddress = "b@example.com", Subject = "Logged", Body = "b", SentBy = "agent1", SentDate = DateTime.UtcNow });
            // The history is read back through the web API and narrowed to the two rows logged
            // here, which are expected in the order they were logged.
            var listed = JsonConvert.DeserializeObject<List<EmailHistory>>(WebTests.Client.GetStringAsync("api/Notification/GetAllHistory").Result);
            Assert.Equal(new[] { "a@example.com", "b@example.com" }, listed.Where(x => x.TicketNumber == "HIST-1" && x.Subject == "Logged").Select(x => x.ToAddress));
        }
    }
}
