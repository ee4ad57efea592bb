/*
 * Each public method turns one ticket event into a subject and an HTML body and hands them to the
 * private Send. Send reads the smtp section, delivers one message and then records it as an
 * EmailHistory row through NotificationRepository. Names, notes and comments pass through
 * WebUtility.HtmlEncode before they enter a body. Nothing is shared between calls: every mail gets
 * its own message, client and repository. Because logging follows delivery, a send that throws
 * leaves no history row.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Configuration;
using System.Net.Mail;
using Jalredex.TicketingSystem.API.Repository;
using Jalredex.TicketingSystem.EntityModel;

namespace Jalredex.TicketingSystem.Notification
{
    /// <summary>
    /// Sends ticket mails through the SmtpClient configured in Web.config (system.net/mailSettings)
    /// and logs each one in the email history of its ticket.
    /// </summary>
    public class EmailNotification : INotification
    {
        /// <summary>
        /// Survey mail to the ticket's contact; a ticket without a survey link gets none.
        /// </summary>
        public void SendNotification(uspGetTicketInfo_Result ticket)
        {
            // Also skips tickets whose Email is empty or whitespace, so in either case nothing is
            // sent and nothing is logged.
            if (string.IsNullOrWhiteSpace(ticket.SurveyLink) || string.IsNullOrWhiteSpace(ticket.Email))
                return;
            var body = $"Dear {WebUtility.HtmlEncode(ticket.ContactFirstName)} {WebUtility.HtmlEncode(ticket.ContactLastName)},<br/>please tell us how we did on ticket {ticket.TicketNumber} ({ticket.TicketTopic}): <a href=\"{ticket.SurveyLink}\">{ticket.SurveyLink}</a>";
            // The history row names ticket.CreatedBy as the sender, since no acting user is passed
            // to this method.
            Send(ticket.TicketNumber, ticket.Email, $"Survey for ticket {ticket.TicketNumber}", body, ticket.CreatedBy);
        }

        public void SendNotificationForEscalte(uspGetTicketInfo_Result ticket, string escalateTo, string emailTo, string notes, string userName, string ticketUrl)
        {
            var body = $"Ticket {ticket.TicketNumber} ({ticket.TicketTopic}) was escalated to {WebUtility.HtmlEncode(escalateTo)} by {WebUtility.HtmlEncode(userName)}.<br/>Notes: {WebUtility.HtmlEncode(notes)}<br/><a href=\"{ticketUrl}\">{ticketUrl}</a>";
            // The subject takes escalateTo as given, because a subject is plain text; only the
            // HTML body encodes it.
            Send(ticket.TicketNumber, emailTo, $"Ticket {ticket.TicketNumber} escalated to {escalateTo}", body, userName);
        }

        public void SendEmailonComment(uspGetTicketInfo_Result ticket, string emailTo, string owner, string commentedBy, string notes, string comment, string oldComment)
        {
            // A non-empty oldComment marks an edit, and null or empty means a new comment. For
            // ticket T-7 with oldComment "old", the subject is "Comment edited on ticket T-7" and
            // the body ends with "Previous comment: old". With oldComment "", the subject is "New
            // comment on ticket T-7".
            var edited = !string.IsNullOrEmpty(oldComment);
            var subject = edited ? $"Comment edited on ticket {ticket.TicketNumber}" : $"New comment on ticket {ticket.TicketNumber}";
            var body = $"Dear {WebUtility.HtmlEncode(owner)},<br/>{WebUtility.HtmlEncode(commentedBy)} {(edited ? "edited a comment" : "commented")} on ticket {ticket.TicketNumber}.<br/>Notes: {WebUtility.HtmlEncode(notes)}<br/>Comment: {WebUtility.HtmlEncode(comment)}"
                + (edited ? $"<br/>Previous comment: {WebUtility.HtmlEncode(oldComment)}" : string.Empty);
            Send(ticket.TicketNumber, emailTo, subject, body, commentedBy);
        }

        public void SendEmailonCommentDelete(uspGetTicketInfo_Result ticket, string emailTo, string owner, string deletedBy, string notes, string comment)
        {
            var body = $"Dear {WebUtility.HtmlEncode(owner)},<br/>{WebUtility.HtmlEncode(deletedBy)} deleted a comment on ticket {ticket.TicketNumber}.<br/>Notes: {WebUtility.HtmlEncode(notes)}<br/>Deleted comment: {WebUtility.HtmlEncode(comment)}";
            Send(ticket.TicketNumber, emailTo, $"Comment deleted on ticket {ticket.TicketNumber}", body, deletedBy);
        }

        /// <summary>
        /// sentBy reaches only the history row; the From address always comes from the smtp
        /// section.
        /// </summary>
        private static void Send(string ticketNumber, string emailTo, string subject, string body, string sentBy)
        {
            // Mono's SmtpClient does not read system.net/mailSettings itself, so they are applied here;
            // a relative pickup folder lies under the application.
            var settings = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
            // The MailMessage constructor parses emailTo as an address list, so a null, empty or
            // malformed value throws before anything is sent or logged.
            using (var message = new MailMessage(settings.From, emailTo, subject, body) { IsBodyHtml = true })
            using (var client = new SmtpClient(settings.Network.Host, settings.Network.Port) { DeliveryMethod = settings.DeliveryMethod })
            {
                // Only pickup-directory delivery needs extra setup; network delivery uses the host
                // and port given to the constructor.
                if (client.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
                {
                    // Path.Combine keeps an absolute configured path as it is. A relative one is
                    // joined to the base directory, so base /srv/app/ with "mail" gives
                    // /srv/app/mail.
                    client.PickupDirectoryLocation = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, settings.SpecifiedPickupDirectory.PickupDirectoryLocation);
                    // CreateDirectory does nothing when the folder already exists, so only the
                    // first mail creates it.
                    Directory.CreateDirectory(client.PickupDirectoryLocation);
                }
                client.Send(message);
            }

            // SentDate is taken in UTC, and Attachments is always an empty string because no
            // attachment is ever added to the message.
            new NotificationRepository().logEmailHistory(new EmailHistory
            {
                TicketNumber = ticketNumber,
                ToAddress = emailTo,
                Subject = subject,
                Body = body,
                Attachments = string.Empty,
                SentBy = sentBy,
                SentDate = DateTime.UtcNow
            });
        }
    }
}
