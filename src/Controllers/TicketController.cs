/*
 * Fronts the ticketing features: lookup lists, ticket creation and editing, comments, activities,
 * followings, dashboard counts and per-user column settings. A TicketRepository is built in
 * Initialize from each request's Authorization header, and every action forwards to it. A few
 * actions add request-side data first. AddTicket and UpdateTicket pass the TicketLink app setting,
 * UploadTempFiles writes uploaded files to disk before listing them, and GetTicketActivityList
 * passes the API's base address.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using Jalredex.TicketingSystem.API.Models;
using Jalredex.TicketingSystem.API.Repository;
using Jalredex.TicketingSystem.EntityModel;

namespace Jalredex.TicketingSystem.API.Controllers
{
    /// <summary>
    /// The repository gets the request's Authorization header, which it passes on to the
    /// knowledge-base service. getTempFileAttachments is reached only through UploadTempFiles: as an
    /// action of its own it would list any folder of the server.
    /// </summary>
    public class TicketController : ApiController
    {
        /// <summary>
        /// Set in Initialize rather than in a constructor, because the request and its headers
        /// exist only from then on.
        /// </summary>
        ITicketRepository _ticketRepository;

        protected override void Initialize(HttpControllerContext controllerContext)
        {
            // base.Initialize must run first; it sets Request, which the next line reads.
            base.Initialize(controllerContext);
            _ticketRepository = new TicketRepository(Request.Headers.Authorization);
        }

        [HttpGet]
        public TicketBasicInfo GetBasicInfo()
        {
            return _ticketRepository.GetBasicInfo();
        }

        [HttpGet]
        public IEnumerable<TicketTopicDto> GetTopicByTicketId(int ticketId)
        {
            return _ticketRepository.GetTopicByTicketId(ticketId);
        }

        [HttpGet]
        public IEnumerable<TicketTypeDto> GetTicketTypes()
        {
            return _ticketRepository.GetTicketTypes();
        }

        [HttpGet]
        public IEnumerable<ContactModeDto> GetContacts()
        {
            return _ticketRepository.GetContacts();
        }

        /// <summary>
        /// The two async lookups await the repository, so the request thread is free while it
        /// works.
        /// </summary>
        [HttpGet]
        public async Task<IEnumerable<TicketStatusDto>> GetTicketStatus()
        {
            return await _ticketRepository.GetTicketStatus();
        }

        [HttpGet]
        public async Task<IEnumerable<TicketPriorityDto>> GetTicketPriorities()
        {
            return await _ticketRepository.GetTicketPriorities();
        }

        [HttpGet]
        public Dictionary<string, Dictionary<string, TicketFieldTypeDto>> GetAllTicketTypeTopicInfoByTicketTypeId(int ticketTypeId)
        {
            return _ticketRepository.GetAllTicketTypeTopicInfoByTicketTypeId(ticketTypeId);
        }

        [HttpPost]
        public IEnumerable<TicketResult> AddTicket([FromBody] NewTicketDto newTicket)
        {
            // The TicketLink setting goes over unchanged here; UpdateTicket fills in its ticket
            // number placeholder itself.
            return _ticketRepository.AddTicket(newTicket, ConfigurationManager.AppSettings["TicketLink"]);
        }

        [HttpPost]
        public bool UpdateTicket([FromBody] TicketDetailsDto editTicket)
        {
            // Every ${TicketNumber} in the TicketLink setting is replaced with this ticket's
            // number; for example, the setting "view?t=${TicketNumber}" with number "1001" gives
            // "view?t=1001". The setting must exist, because a missing key gives null and Replace
            // throws.
            return _ticketRepository.UpdateTicket(editTicket, ConfigurationManager.AppSettings["TicketLink"].Replace("${TicketNumber}", editTicket.TicketNumber));
        }

        [HttpGet]
        public TicketDetailsDto GetTicketDetails(string tiketNumber, string currentUser)
        {
            // The parameter is named tiketNumber, so the query string must use that spelling.
            return _ticketRepository.GetTicketDetails(tiketNumber, currentUser);
        }

        /// <summary>
        /// Saves the posted files into Uploads\Temp\{referenceId}, where AddTicket and UpdateTicket
        /// pick them up, and answers with the files now in that folder.
        /// </summary>
        [HttpPost]
        public List<TicketAttachment> UploadTempFiles(string referenceId, string uploadedBy)
        {
            // The folder sits under the application's base directory and is named by referenceId,
            // so uploads for one reference gather in one place across calls.
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Uploads\\Temp\\" + referenceId);
            // CreateDirectory does nothing when the folder already exists, so later uploads for
            // the same reference add to it.
            Directory.CreateDirectory(folder);
            // Files are read from the ASP.NET request, because the multipart body is not bound to
            // an action parameter.
            var files = HttpContext.Current.Request.Files;
            for (var i = 0; i < files.Count; i++)
            {
                // Path.GetFileName drops any directory part sent with the name, so each file lands
                // directly in the folder under its own name.
                files[i].SaveAs(Path.Combine(folder, Path.GetFileName(files[i].FileName)));
            }
            // When no files are posted, the loop does nothing and this call still lists what is
            // already in the folder.
            return _ticketRepository.getTempFileAttachments(folder, uploadedBy);
        }

        [HttpGet]
        public IEnumerable<CommentDto> GetTicketComments(string ticketNumber)
        {
            return _ticketRepository.GetTicketComments(ticketNumber);
        }

        [HttpGet]
        public ActivityFollowingDto GetTicketActivities(string ticketNumber)
        {
            return _ticketRepository.GetTicketActivities(ticketNumber);
        }

        [HttpPost]
        public int SaveComments([FromBody] CommentDto comment)
        {
            return _ticketRepository.SaveComments(comment);
        }

        [HttpPost]
        public bool UpdateComments([FromBody] CommentDto comment)
        {
            return _ticketRepository.UpdateComments(comment);
        }

        [HttpPost]
        public bool DeleteComment(int commentId, string deletedBy)
        {
            return _ticketRepository.DeleteComment(commentId, deletedBy);
        }

        [HttpPost]
        public bool InsertActivity([FromBody] ActivityDto activity)
        {
            return _ticketRepository.InsertActivity(activity);
        }

        [HttpPost]
        public void SendEmailOnAddTicket([FromBody] List<string> ticketnumbers)
        {
            _ticketRepository.SendEmailOnAddTicket(ticketnumbers);
        }

        /// <summary>
        /// Links in the activities (e.g. to attachments under Uploads/Docs/) start at this API's base URL.
        /// </summary>
        [HttpGet]
        public List<ActivityHistory> GetTicketActivityList(string ticketNumber)
        {
            // Scheme, host and port, plus the virtual root with one trailing slash. A root of
            // "/app" gives the authority plus "/app/". The root "/" trims to empty, so the result
            // is the authority plus "/".
            var hostUrl = Request.RequestUri.GetLeftPart(UriPartial.Authority) + Request.GetRequestContext().VirtualPathRoot.TrimEnd('/') + "/";
            return _ticketRepository.GetTicketActivityList(ticketNumber, hostUrl);
        }

        [HttpGet]
        public List<string> GetTicketFollowings(string ticketNumber)
        {
            return _ticketRepository.GetTicketFollowings(ticketNumber);
        }

        [HttpPost]
        public bool DeleteTicket(string ticketNum)
        {
            return _ticketRepository.DeleteTicket(ticketNum);
        }

        [HttpGet]
        public List<GetTicketTypeTrends_Result> GetTicketTypeTrends(string user, string statusIds, int days, DateTime localDateTime)
        {
            return _ticketRepository.GetTicketTypeTrends(user, statusIds, days, localDateTime);
        }

        [HttpGet]
        public List<GetOpenTicketStatus_Result> OpenTicketStatus(string users)
        {
            return _ticketRepository.OpenTicketStatus(users);
        }

        [HttpGet]
        public List<GetOpenTicketsByUser_Result> OpenTicketCountByUser(string users)
        {
            return _ticketRepository.OpenTicketCountByUser(users);
        }

        [HttpGet]
        public List<uspGetUserEnabledColumns_Result> GetUserEnabledTicketListColumnList(string userName)
        {
            return _ticketRepository.GetUserEnabledTicketListColumnList(userName);
        }

        [HttpPost]
        public void UpdateUserEnabledTicketListColumnList(string userName, [FromBody] List<string> enabledCols)
        {
            // userName is taken from the query string and the column list from the JSON body.
            _ticketRepository.UpdateUserEnabledTicketListColumnList(userName, enabledCols);
        }
    }
}
