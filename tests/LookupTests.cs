/*
 * Checks the lookup data that fills the ticket forms: countries, states, models, ticket types,
 * statuses, priorities, contacts and topics, and the field layout of each topic of ticket type 6.
 * The tests only read seeded data, so they expect the seed to hold more than one row for each
 * list.
 */
using System.Linq;
using Jalredex.TicketingSystem.API.Repository;
using Xunit;

namespace Backend.Tests
{
    public class LookupTests
    {
        [Fact]
        public void ListsCountriesAndStates()
        {
            var repository = new CommonDataRepository();
            // These lookups return tasks, and Result blocks until each one finishes.
            var countries = repository.GetAllCountries().Result.ToList();
            var states = repository.GetAllStates().Result.ToList();
            Assert.True(countries.Count > 1 && countries.All(x => x.Id > 0 && x.Name != null));
            Assert.True(states.Count > 1 && states.All(x => x.Name != null));
        }

        [Fact]
        public void ListsModels()
        {
            var models = new ModelRepository().Models();
            Assert.True(models.Count > 1);
            Assert.Contains(models, x => x.Model == "JX-100");
        }

        [Fact]
        public void GivesTheTicketFormData()
        {
            var repository = new TicketRepository();
            var info = repository.GetBasicInfo();
            Assert.True(info.ticketsType.Count() > 1 && info.contactsMode.Count() > 1 && info.ticketTopics.Count() > 1);
            Assert.NotEmpty(info.troubleshootingTopicdetails);
            Assert.NotEmpty(info.BadgeTopicdetails);
            Assert.True(repository.GetTicketStatus().Result.Count() > 1);
            // Every priority is expected to carry a positive number of days until it is due.
            Assert.All(repository.GetTicketPriorities().Result, x => Assert.True(x.DueDate > 0));
            Assert.True(repository.GetContacts().Count() > 1 && repository.GetTicketTypes().Count() > 1);

            var topics = repository.GetTopicByTicketId(6).ToList();
            Assert.NotEmpty(topics);
            // Topics fetched for a type id must all belong to that type.
            Assert.All(topics, x => Assert.Equal(6, x.TicketTypeID));
        }

        [Fact]
        public void FieldInfoOfATypeFillsEachControlsOptions()
        {
            // Topics come keyed by name, each holding a map of field definitions, and the keys are
            // expected in this seeded order.
            var topics = new TicketRepository().GetAllTicketTypeTopicInfoByTicketTypeId(6);
            Assert.Equal(new[] { "Device Issue", "Connectivity Issue" }, topics.Keys);
            var fields = topics["Device Issue"].Values.ToList();
            Assert.NotEmpty(fields.Single(x => x.KeyName == "TicketStatusID").Options);
            // The priority field carries its choices in OptionsEx, which holds the due days,
            // rather than in Options.
            Assert.All(fields.Single(x => x.KeyName == "TicketPriorityID").OptionsEx, x => Assert.True(x.DueDateDays > 0));
            Assert.Contains(fields.Single(x => x.ControlName == "Model").Options, x => x.Name == "JX-100");
            Assert.NotEmpty(fields.Single(x => x.ControlName == "QC Issue").Options);
            var listBox = fields.Single(x => x.ControlType == "List Box");
            // A list box is expected to have one value per option, plus a header.
            Assert.Equal(listBox.Options.Count, listBox.ListValues.Count);
            Assert.NotNull(listBox.ListHeader);
            Assert.NotEmpty(fields.Single(x => x.ControlType == "Drop Down Json").Options);
            // The reference id field arrives already filled, unlike the other fields.
            Assert.NotNull(fields.First(x => x.KeyName == "ReferenceId").Value);
        }
    }
}
