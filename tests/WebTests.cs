/*
 * Exercises the running web API over HTTP, with direct repository calls, to check how the ticket
 * activity list is rendered and how temporary uploads are named. The first test creates an
 * escalated ticket, waits for its mail, inserts two field activities, then reads the formatted
 * history back. The second posts a two-file multipart form and reads the returned attachments.
 * Both tests share one static HttpClient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Jalredex.TicketingSystem.API.Models;
using Jalredex.TicketingSystem.API.Repository;
using Jalredex.TicketingSystem.EntityModel;
using Newtonsoft.Json;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Calls through the started web app (scripts/start.sh), for what needs an ASP.NET request.
    /// </summary>
    public class WebTests
    {
        /// <summary>
        /// The API_URL environment variable overrides the local default, and the relative request
        /// paths below resolve against this base.
        /// </summary>
        internal static readonly HttpClient Client = new HttpClient { BaseAddress = new Uri(Environment.GetEnvironmentVariable("API_URL") ?? "http://127.0.0.1:8080/") };

        [Fact]
        public void FormatsTheActivityListWithTheHtmlTemplates()
        {
            var topic = TicketForm.Topic(6);
            topic["Escalate"].Value = "agent2";
            topic["Notes"].Value = "<i>n</i>";
            var result = TicketForm.Add(6, "agent1", topic)[0];
            Db.Eventually(() => Db.Mails(result.TicketNumber, "agent2@example.com", "%escalated%") == 1);
            var repository = new TicketRepository();
            // Two type-2 activities are added: a date change, and a Notes change whose new value
            // contains markup, so the list shows both plain and escaped output.
            repository.InsertActivity(new ActivityDto { ActivityReferenceID = result.TicketID, ActivityTypeID = 2, ActivityField = "Due Date", OldValue = "1/1/2027", NewValue = "1/2/2027", ActivityBy = "agent1" });
            repository.InsertActivity(new ActivityDto { ActivityReferenceID = result.TicketID, ActivityTypeID = 2, ActivityField = "Notes", OldValue = "before", NewValue = "<i>after</i>", ActivityBy = "agent1" });

            var json = Client.GetStringAsync("api/Ticket/GetTicketActivityList?ticketNumber=" + result.TicketNumber).Result;
            var history = JsonConvert.DeserializeObject<List<ActivityHistory>>(json);

            // Single fails the test if there is no Email entry or more than one.
            var mail = history.Single(x => x.ActivityField == "Email");
            Assert.Contains("Ticket " + result.TicketNumber + " escalated to agent2", mail.ActivityContent);
            Assert.Contains("<b>To:</b> agent2@example.com", mail.ActivityContent);
            // The Notes value from the ticket form must appear escaped in the mail body, so
            // "<i>n</i>" becomes "&lt;i&gt;n&lt;/i&gt;".
            Assert.Contains("Notes: &lt;i&gt;n&lt;/i&gt;<br/>", mail.ActivityContent);
            // Due Date content is expected to begin with the old value and then the new value,
            // each followed by a comma.
            Assert.StartsWith("1/1/2027,1/2/2027,", history.Single(x => x.ActivityField == "Due Date").ActivityContent);
            Assert.Contains("<span class=\"old\">before</span> &rarr; <span class=\"new\">&lt;i&gt;after&lt;/i&gt;</span>", history.Single(x => x.ActivityField == "Notes").ActivityContent);
            Assert.All(history, x => Assert.Equal(result.TicketNumber, x.TicketNumber));
        }

        [Fact]
        public void UploadsTempFilesAndListsThem()
        {
            // A new GUID keeps the uploaded files apart from those of earlier runs.
            var referenceId = Guid.NewGuid().ToString();
            var form = new MultipartFormDataContent
            {
                { new StringContent("second"), "files", "b file.txt" },
                { new StringContent("first"), "files", "a.txt" }
            };

            var response = Client.PostAsync($"api/Ticket/UploadTempFiles?referenceId={referenceId}&uploadedBy=agent1", form).Result;
            var files = JsonConvert.DeserializeObject<List<TicketAttachment>>(response.Content.ReadAsStringAsync().Result);

            // The test expects a.txt first even though it was posted second, and expects the space
            // in "b file.txt" to become an underscore.
            Assert.Equal(new[] { "a.txt", "b_file.txt" }, files.Select(x => x.Filename));
            Assert.All(files, x => Assert.Equal("agent1", x.UploadedBy));
        }
    }
}
