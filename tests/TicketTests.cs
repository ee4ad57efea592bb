/*
 * Tests reading, following, deleting and counting tickets added through TicketForm. Tickets added
 * together in one call are expected to be related to each other, which the details and delete
 * tests rely on. Followings are written straight to the database through the entity context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalredex.TicketingSystem.API.Repository;
using Jalredex.TicketingSystem.EntityModel;
using Xunit;

namespace Backend.Tests
{
    public class TicketTests
    {
        private readonly TicketRepository _repository = new TicketRepository();

        /// <summary>
        /// Adds an active following row directly, bypassing the repository.
        /// </summary>
        private static void Follow(string ticketNumber, string userName)
        {
            using (var context = new Ralteto_DatabaseEntities())
            {
                context.Followings.Add(new Following { TicketNumber = ticketNumber, FollowedBy = userName, IsActive = true });
                context.SaveChanges();
            }
        }

        [Fact]
        public void ReadsTicketDetailsWithRelatedTicketsAndFollowing()
        {
            var related = TicketForm.Topic(6, 1);
            // The second topic gets no due date, so adding a ticket must accept an empty one.
            related["DueDate"].Value = string.Empty;
            var results = TicketForm.Add(6, "agent1", TicketForm.Topic(6, 0), related);
            Assert.Equal(2, results.Count);
            var number = results[0].TicketNumber;
            Follow(number, "agent2");

            var details = _repository.GetTicketDetails(number, "agent2");
            Assert.Equal(number, details.TicketNumber);
            Assert.Equal(6, details.TicketTypeId);
            // Following is expected to be true for a user who follows the ticket and false for one
            // who does not.
            Assert.True(details.Following);
            Assert.False(_repository.GetTicketDetails(number, "agent1").Following);
            // The other ticket added in the same call is listed as related.
            Assert.Equal(new List<string> { results[1].TicketNumber }, details.RelatedTickets);
            var fields = details.Topics[details.TopicKeyName];
            Assert.Equal("Notes text", fields["Notes"].Value);
            // The due date TicketForm set comes back as text that parses to today plus three days.
            Assert.Equal(DateTime.Today.AddDays(3), DateTime.Parse(fields["DueDate"].Value));
            Assert.Equal("false", fields["IsSurvey"].Value);
            Assert.NotEmpty(fields.Values.Single(x => x.ControlType == "List Box").ListValues);
            // An unknown ticket number gives null.
            Assert.Null(_repository.GetTicketDetails("NO-SUCH-TICKET", "agent1"));
        }

        [Fact]
        public void ListsFollowingsAndDeletesATicket()
        {
            var results = TicketForm.Add(6, "agent1", TicketForm.Topic(6, 0), TicketForm.Topic(6, 1));
            Follow(results[0].TicketNumber, "agent2");
            Follow(results[0].TicketNumber, "supervisor");
            Assert.Equal(new[] { "agent2", "supervisor" }, _repository.GetTicketFollowings(results[0].TicketNumber).OrderBy(x => x));

            // Deleting the second ticket removes it from the first ticket's related list.
            Assert.True(_repository.DeleteTicket(results[1].TicketNumber));
            Assert.Empty(_repository.GetTicketDetails(results[0].TicketNumber, "agent1").RelatedTickets);
        }

        [Fact]
        public void CountsTicketsForTheDashboard()
        {
            TicketForm.Add(6, "dash-user", TicketForm.Topic(6, 0), TicketForm.Topic(6, 1));
            // The form's status field holds the first status option, which is the status the new
            // tickets carry.
            var statusId = TicketForm.Topic(6)["TicketStatusID"].Value;

            // No other test adds tickets under this user name, so the sums count only the two
            // tickets added above, over a seven-day range.
            var trends = _repository.GetTicketTypeTrends("dash-user", statusId, 7, DateTime.Now);
            Assert.Equal(2, trends.Sum(x => x.TicketCount));
            // An unknown status id is expected to give no trend rows.
            Assert.Empty(_repository.GetTicketTypeTrends("dash-user", "999", 7, DateTime.Now));
            Assert.Equal(2, _repository.OpenTicketStatus("dash-user").Sum(x => x.TicketCount));
            Assert.Equal(2, _repository.OpenTicketCountByUser("dash-user").Single(x => x.UserName == "dash-user").TicketCount);
        }

        [Fact]
        public void ReadsAndUpdatesTheListColumnsOfAUser()
        {
            var columns = _repository.GetUserEnabledTicketListColumnList("columns-user");
            Assert.True(columns.Count > 2);
            var chosen = columns.Take(2).Select(x => x.ColumnName).ToList();

            // Enables only the chosen columns; the check then expects every other column to be
            // disabled.
            _repository.UpdateUserEnabledTicketListColumnList("columns-user", chosen);
            var enabled = _repository.GetUserEnabledTicketListColumnList("columns-user").Where(x => x.IsEnabled).Select(x => x.ColumnName);
            Assert.Equal(chosen.OrderBy(x => x), enabled.OrderBy(x => x));
        }
    }
}
