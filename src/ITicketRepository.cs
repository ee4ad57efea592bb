/*
 * Declares the ticket repository contract, covering lookup data, ticket creation and editing,
 * comments, activity history, followings, dashboard statistics and per-user ticket-list column
 * settings. Status and priority lookups are asynchronous while the rest are synchronous. Methods
 * that add, update or list ticket activity also take a host URL alongside the data.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalredex.TicketingSystem.API.Models;
using Jalredex.TicketingSystem.EntityModel;

namespace Jalredex.TicketingSystem.API.Repository
{
    public interface ITicketRepository
    {
        TicketBasicInfo GetBasicInfo();
        IEnumerable<TicketTopicDto> GetTopicByTicketId(int ticketId);
        IEnumerable<TicketTypeDto> GetTicketTypes();
        IEnumerable<ContactModeDto> GetContacts();
        Task<IEnumerable<TicketStatusDto>> GetTicketStatus();
        Task<IEnumerable<TicketPriorityDto>> GetTicketPriorities();
        /// <summary>
        /// Returns a two-level dictionary keyed by strings at both levels, with field type DTOs at
        /// the inner level, for one ticket type id.
        /// </summary>
        Dictionary<string, Dictionary<string, TicketFieldTypeDto>> GetAllTicketTypeTopicInfoByTicketTypeId(int ticketTypeId);
        /// <summary>
        /// Returns a sequence of TicketResult rather than a single value; SendEmailOnAddTicket
        /// below takes a list of ticket numbers.
        /// </summary>
        IEnumerable<TicketResult> AddTicket(NewTicketDto newTicket, string hostUrl);
        bool UpdateTicket(TicketDetailsDto editTicket, string hostUrl);
        TicketDetailsDto GetTicketDetails(string tiketNumber, string currentUser);
        List<TicketAttachment> getTempFileAttachments(string fileDirectory, string uploadedBy);
        IEnumerable<CommentDto> GetTicketComments(string ticketNumber);
        ActivityFollowingDto GetTicketActivities(string ticketNumber);
        int SaveComments(CommentDto comment);
        bool UpdateComments(CommentDto comment);
        bool DeleteComment(int commentId, string deletedBy);
        bool InsertActivity(ActivityDto activity);
        void SendEmailOnAddTicket(List<string> ticketnumbers);
        List<ActivityHistory> GetTicketActivityList(string ticketNumber, string hostUrl);
        List<string> GetTicketFollowings(string ticketNumber);
        bool DeleteTicket(string ticketNum);
        /// <summary>
        /// Status ids and users are passed as single strings, not lists, here and in the two
        /// open-ticket methods below.
        /// </summary>
        List<GetTicketTypeTrends_Result> GetTicketTypeTrends(string user, string statusIds, int days, System.DateTime localDateTime);
        List<GetOpenTicketStatus_Result> OpenTicketStatus(string users);
        List<GetOpenTicketsByUser_Result> OpenTicketCountByUser(string users);
        List<uspGetUserEnabledColumns_Result> GetUserEnabledTicketListColumnList(string userName);
        /// <summary>
        /// Takes column names as plain strings, while GetUserEnabledTicketListColumnList reads a
        /// user's enabled columns back as result rows.
        /// </summary>
        void UpdateUserEnabledTicketListColumnList(string userName, List<string> enabledCols);
    }
}
