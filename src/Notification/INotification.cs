/*
 * The four mail operations a ticket event can trigger: survey, escalation, a comment added or
 * edited, and a comment deleted. Each takes the uspGetTicketInfo_Result row plus the event's text,
 * and EmailNotification implements all four.
 */
using Jalredex.TicketingSystem.EntityModel;

namespace Jalredex.TicketingSystem.Notification
{
    public interface INotification
    {
        void SendNotification(uspGetTicketInfo_Result ticket);
        void SendNotificationForEscalte(uspGetTicketInfo_Result ticket, string escalateTo, string emailTo, string notes, string userName, string ticketUrl);
        void SendEmailonComment(uspGetTicketInfo_Result ticket, string emailTo, string owner, string commentedBy, string notes, string comment, string oldComment);
        void SendEmailonCommentDelete(uspGetTicketInfo_Result ticket, string emailTo, string owner, string deletedBy, string notes, string comment);
    }
}
