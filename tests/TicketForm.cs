/*
 * Takes the field definitions of one topic of a ticket type, fills each field with a fixed value
 * chosen by its key name or control type, and adds tickets whose topics are these filled maps.
 * Each Add call first saves a fresh customer contact, so tickets never share a contact.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalredex.TicketingSystem.API.Models;
using Jalredex.TicketingSystem.API.Repository;

namespace Backend.Tests
{
    /// <summary>
    /// Fills the ticket form of a ticket type the way the client does, and adds tickets with it.
    /// </summary>
    internal static class TicketForm
    {
        public static Dictionary<string, TicketFieldTypeDto> Topic(int ticketTypeId, int topicIndex = 0)
        {
            // The topic is picked by position, so indexes 0 and 1 depend on the order in which the
            // repository returns the topics.
            var topic = new TicketRepository().GetAllTicketTypeTopicInfoByTicketTypeId(ticketTypeId).Values.ElementAt(topicIndex);
            foreach (var field in topic.Values)
            {
                // Key names are checked before control types, so a status field gets its first
                // option id through its key name even if it is also a drop-down.
                if (field.KeyName == "TicketStatusID")
                    field.Value = field.Options.First().Id;
                else if (field.KeyName == "TicketPriorityID")
                    field.Value = field.OptionsEx.First().Id;
                else if (field.KeyName == "DueDate")
                    field.Value = DateTime.Today.AddDays(3).ToString("yyyy-MM-dd");
                else if (field.KeyName == "IsSurvey")
                    field.Value = "false";
                else if (field.KeyName == "Escalate")
                    field.Value = string.Empty;
                else if (field.ControlType == "Drop Down")
                    field.Value = field.Options.First().Id;
                else if (field.ControlType == "List Box")
                    field.ListValues.ForEach(x => x.Value = "2");
                else if (field.KeyName != "ReferenceId" && field.ControlType != "Drop Down Json")
                    field.Value = field.KeyName + " text";
            }
            return topic;
        }

        public static List<TicketResult> Add(int ticketTypeId, string userName, params Dictionary<string, TicketFieldTypeDto>[] topics)
        {
            var ticket = new NewTicketDto
            {
                CustomerContactId = Contact(),
                ContactModeId = 1,
                TicketTypeId = ticketTypeId,
                UserName = userName,
                Topics = topics.ToDictionary(x => x.Values.First().TicketTopicID.ToString(), x => x)
            };
            // Passes a ticket URL template with a placeholder for the ticket number.
            return new TicketRepository().AddTicket(ticket, "http://127.0.0.1/ticket/${TicketNumber}").ToList();
        }

        /// <summary>
        /// Saves a new contact and returns the id the save assigned.
        /// </summary>
        private static int Contact()
        {
            var repository = new OdataRepository();
            var contact = repository.Add(new Jalredex.TicketingSystem.EntityModel.CustomerContact
            {
                CompanyName = "Ticket Co",
                ContactFirstName = "Terry",
                ContactLastName = "Jones",
                Email = "terry@example.com",
                PhoneNumber = "555-0400",
                CreatedBy = "agent1"
            });
            repository.SaveChanges();
            return contact.CustomerContactID;
        }
    }
}
