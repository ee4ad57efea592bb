/*
 * Reads and writes tickets through short-lived Entity Framework contexts and stored procedures,
 * and moves each ticket's data between table rows and a nested form layout that maps topic to
 * field key to field DTO. GetAllTicketTypeTopicInfoByTicketTypeId and GetTicketTopicDetails build
 * that layout from TicketFieldTypes metadata, with stored values filled in for the second.
 * SaveTicket and UpdateTicketInfo read a submitted layout back into header and detail rows and
 * hand them to insert or update procedures; the update path also diffs against GetTicketDetails to
 * build audit entries. Comments, followings, attachment folders, knowledge-base drafts and
 * notification emails hang off these paths, some on background tasks. Every method opens its own
 * context, so the only state shared between calls is the model repository, the survey repository
 * and the authorization header held by the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalredex.TicketingSystem.EntityModel;
using Jalredex.TicketingSystem.API.Models;
using Jalredex.TicketingSystem.Notification;
using System.Net.Http;
using Newtonsoft.Json;
using Jalredex.KnowledgeBase.API.Models;
using System.Configuration;
using System.Net.Http.Headers;
using Jalredex.TicketingSystem.API.Helper;
using EntityFrameworkExtras.EF6;
using System.Data.SqlClient;
using System.Threading.Tasks;
using System.Collections;
using System.Text;
using System.IO;
using System.Web;
using System.Data.Entity;

namespace Jalredex.TicketingSystem.API.Repository
{
    /// <summary>
    /// Implements ITicketRepository. The model and survey repositories are created when the
    /// instance is created, and the authorization header is fixed by the constructor. The only
    /// thing any of the methods below share is those three fields.
    /// </summary>
    public class TicketRepository : ITicketRepository
    {
        /// <summary>
        /// Supplies the option list for every "Model" drop down, in both the new-ticket layout and
        /// the stored-ticket layout. Both callers load it once per call and reuse it for every
        /// topic and field.
        /// </summary>
        readonly IModelRepository _modelRepo = new ModelRepository();
        /// <summary>
        /// UpdateTicketInfo uses this for two decisions. It checks whether a survey already exists
        /// before it creates a new survey link, and it checks whether the survey is open before it
        /// sends the survey email.
        /// </summary>
        readonly ISurveyRepository _surveyRepo = new SurveyRepository();
        /// <summary>
        /// Copied as-is onto the Authorization header of every knowledge-base POST. It stays null
        /// when the parameterless constructor is used, so those requests then go out without an
        /// Authorization header.
        /// </summary>
        AuthenticationHeaderValue _authorization = null;

        /// <summary>
        /// Leaves _authorization null. Every other member behaves the same, except that
        /// knowledge-base posts carry no credentials.
        /// </summary>
        public TicketRepository()
        {
        }

        /// <summary>
        /// Stores the caller's header instance unchanged. The same instance is assigned to each new
        /// HttpClient that PostArticleKB creates.
        /// </summary>
        public TicketRepository(AuthenticationHeaderValue authorization)
        {
            _authorization = authorization;
        }

        /// <summary>
        /// Runs five independent reads, each with its own context. The two detail maps are the
        /// layouts for ticket types 6 and 3. Each call produces fresh ReferenceId GUIDs for every
        /// topic, so two calls never share upload folder names.
        /// </summary>
        public TicketBasicInfo GetBasicInfo()
        {
            return new TicketBasicInfo
            {
                contactsMode = GetContacts(),
                ticketsType = GetTicketTypes(),
                ticketTopics = GetTopics(),
                troubleshootingTopicdetails = GetAllTicketTypeTopicInfoByTicketTypeId(6),
                BadgeTopicdetails = GetAllTicketTypeTopicInfoByTicketTypeId(3)
            };
        }

        /// <summary>
        /// Description is mapped to DisplayName. ToList runs inside the using block so the query
        /// executes before the context is disposed. Returning the deferred query would fail when it
        /// is enumerated later.
        /// </summary>
        public IEnumerable<ContactModeDto> GetContacts()
        {
            using (var _jalredexDb = new Ralteto_DatabaseEntities())
            {
                return _jalredexDb.ContactModes.Select(x => new ContactModeDto
                {
                    ContactModeId = x.ContactModeID,
                    Name = x.Name,
                    DisplayName = x.Description,
                    Selected = x.IsSelected
                }).ToList();
            }
        }

        /// <summary>
        /// Same projection pattern as GetContacts. Every row is returned with no IsActive filter,
        /// and ToList forces execution before the context is disposed.
        /// </summary>
        public IEnumerable<TicketTypeDto> GetTicketTypes()
        {
            using (var _jalredexDb = new Ralteto_DatabaseEntities())
            {
                return _jalredexDb.TicketTypes.Select(x => new TicketTypeDto
                {
                    TicketTypeID = x.TicketTypeID,
                    Name = x.Name,
                    DisplayName = x.Description,
                    Selected = x.IsSelected
                }).ToList();
            }
        }

        /// <summary>
        /// Returns every topic row, active or not, unlike the layout builder.
        /// AddToKBWithoutCategory calls this once per ticket to look up a topic name, so each of
        /// those lookups reads the whole table again.
        /// </summary>
        private IEnumerable<TicketTopicDto> GetTopics()
        {
            using (var _jalredexDb = new Ralteto_DatabaseEntities())
            {
                return _jalredexDb.TicketTopics
                    .Select(x => new TicketTopicDto
                    {
                        TicketTopicID = x.TicketTopicID,
                        Name = x.Name,
                        KeyName = x.KeyName,
                        Description = x.Description,
                        Selected = x.IsSelected,
                        TicketTypeID = x.TicketTypeID
                    })
                    .ToList();
            }

        }

        /// <summary>
        /// The argument is compared with TicketTypeID, not with a ticket key, so the result is
        /// every topic under one ticket type. The cast on IsActive requires a non-null database
        /// value for every row the query reads.
        /// </summary>
        public IEnumerable<TicketTopicDto> GetTopicByTicketId(int ticketId)
        {
            using (var _jalredexDb = new Ralteto_DatabaseEntities())
            {
                // The filter runs after the projection, against the DTO property. Entity Framework
                // still translates it into the SQL WHERE clause because TicketTypeID maps straight
                // to the column.
                var data = _jalredexDb.TicketTopics.Select
                    (
                    x => new TicketTopicDto
                    {
                        TicketTopicID = x.TicketTopicID,
                        TicketTypeID = x.TicketTypeID,
                        Name = x.Name,
                        Description = x.Description,
                        IsActive = (bool)x.IsActive,
                        Selected = x.IsSelected == true
                    }
                    ).Where(x => x.TicketTypeID == ticketId).ToList();
                return data;

            }
        }
        /// <summary>
        /// Builds the blank form for a new ticket of one type. The outer key is the topic Name. The
        /// inner key is each field's KeyName, plus a synthetic "ReferenceId" entry. Option lists
        /// come from reference tables or from sibling metadata rows that share a KeyName.
        /// SaveTicket expects this exact shape back, with Value filled in by the client.
        /// </summary>
        public Dictionary<string, Dictionary<string, TicketFieldTypeDto>> GetAllTicketTypeTopicInfoByTicketTypeId(int ticketTypeId)
        {
            // Loaded once, before the context opens, and reused for every "Model" control in every
            // topic of this call.
            var models = _modelRepo.Models();



            using (var _jalredexDb = new Ralteto_DatabaseEntities())
            {
                // OrderByDescending on a bool puts true before false, so the preselected statuses
                // come first in the option list. The same ordering is used for priorities below.
                var ticketStatus = _jalredexDb.TicketStatus.OrderByDescending(x => x.IsSelected).ToList();
                // Only active QC issues are included, ordered by id. Their IsSelected values pass
                // through as the option's Selected flag.
                var qcIssue = _jalredexDb.QCIssues.Where(x => x.IsActive == true).OrderBy(x => x.QCIssueID).ToList();
                var ticketPriority = _jalredexDb.TicketPriorities.OrderByDescending(x => x.IsSelected).ToList();
                var data = new Dictionary<string, Dictionary<string, TicketFieldTypeDto>>();
                // Only active topics of the requested type get an entry. An inactive topic is
                // simply absent from the returned map.
                var tickTopics = _jalredexDb.TicketTopics.Where(x => x.TicketTypeID == ticketTypeId && x.IsActive == true).ToList();

                // This is left as an IQueryable, so each topic's Where(...).ToList() below sends
                // its own query. One call therefore costs one query per active topic, in addition
                // to the reference lists above.
                var ticketFieldTypes = _jalredexDb.TicketFieldTypes.Where(x => x.IsActive == true);

                foreach (var topic in tickTopics)
                {
                    Dictionary<string, TicketFieldTypeDto> topics = new Dictionary<string, TicketFieldTypeDto>();
                    // allTicketFields keeps every row of the topic, including the option rows that
                    // repeat a KeyName. fields keeps the first row per KeyName, so each key
                    // becomes exactly one control. For example, three rows with KeyName "Color"
                    // and FieldNames Red, Green and Blue give one control whose options are
                    // rebuilt from all three.
                    var allTicketFields = ticketFieldTypes.Where(x => x.TicketTopicID == topic.TicketTopicID).ToList();
                    var fields = allTicketFields.DistinctBy(x => x.KeyName).ToList();

                    foreach (var topicField in fields)
                    {
                        // All three lists start empty, so every AddRange below has a target and
                        // the client always receives lists rather than nulls. DisplayName and
                        // ControlName both come from the row's ControlName.
                        var topicInfo = new TicketFieldTypeDto()
                        {
                            Options = new List<FieldOption>(),
                            OptionsEx = new List<FieldOptionEx>(),
                            ListValues = new List<ListOption>(),
                            TicketFieldTypeID
                           = topicField.TicketFieldTypeID,
                            TicketTopicID
                           = topicField.TicketTopicID,
                            DataType
                           = topicField.DataType,
                            ControlType = topicField.ControlType,
                            DisplayName = topicField.ControlName,
                            ControlName = topicField.ControlName,
                            KeyName = topicField.KeyName,
                            IsDisabled = topicField.IsDisabled,
                            IsEnabledOnEscalate = topicField.IsEnabledOnEscalate,
                            IsRequired = topicField.IsRequired
                        };

                        // "Drop Down Json" controls get the year list from YearHelper. On save,
                        // the whole Options list, including whichever entry the client marked
                        // Selected, is serialized to JSON as the stored value.
                        if (topicField.ControlType == "Drop Down Json")
                        {
                            topicInfo.Options.AddRange(YearHelper.GetYearList());
                        }

                        // A plain drop down takes its options from one of four sources.
                        // ControlName "Model" uses the model repository, "QC Issue" uses the
                        // QCIssues table, and "Complaint Type" and every other name use the
                        // topic's own rows with the same KeyName. The sources differ only in
                        // ordering.
                        if (topicField.ControlType == "Drop Down")
                        {
                            if (topicField.ControlName == "Model")
                            {
                                // Options are sorted by model name. The Id is the model Id as a
                                // string, and that string is what SaveTicket stores as the detail
                                // Value for this control.
                                List<FieldOption> modelList = models
                                    .Select(x => new FieldOption() { Name = x.Model, Id = x.Id.ToString(), Selected = x.IsSelected })
                                    .OrderBy(x => x.Name)
                                    .ToList();
                                topicInfo.Options.AddRange(modelList);
                            }
                            else if (topicField.ControlName == "QC Issue")
                            {
                                List<FieldOption> qcIssueList = qcIssue
                                    .Select(x => new FieldOption() { Name = x.Name, Id = x.QCIssueID.ToString(), Selected = x.IsSelected })
                                    .ToList();
                                topicInfo.Options.AddRange(qcIssueList);
                            }
                            else if (topicField.ControlName == "Complaint Type")
                            {
                                // Sorted by UpdatedDate first, with IsSelected as a tie-break
                                // where false sorts before true. The option Id is the option row's
                                // own TicketFieldTypeID.
                                var complaintType = allTicketFields
                                    .Where(y => y.ControlType == "Drop Down" && y.KeyName == topicInfo.KeyName)
                                    .OrderBy(x => x.UpdatedDate)
                                    .ThenBy(x => x.IsSelected)
                                    .Select(
                                        x => new FieldOption() { Name = x.FieldName, Id = x.TicketFieldTypeID.ToString(), Selected = x.IsSelected })
                                     .ToList();
                                topicInfo.Options.AddRange(complaintType);
                            }
                            else
                            {
                                // Preselected rows come first. Each option Id is the sibling row's
                                // TicketFieldTypeID as a string. SaveTicket later parses the first
                                // selected Id back to an int and uses it as the detail row's
                                // FieldTypeID.
                                var fieldList = allTicketFields
                                     .Where(y => y.ControlType == "Drop Down" && y.KeyName == topicInfo.KeyName)
                                     .OrderByDescending(x => x.IsSelected)
                                    .Select(x => new FieldOption()
                                    {
                                        Name = x.FieldName,
                                        Id = x.TicketFieldTypeID.ToString(),
                                        Selected = x.IsSelected
                                    })
                                    .ToList();
                                topicInfo.Options.AddRange(fieldList);
                            }
                        }

                        // Contains matches both "List Box" and "List Box Header". This matters
                        // when the header row happens to be the one DistinctBy kept. The control
                        // type is then rewritten to exactly "List Box", which is the value
                        // SaveTicket checks with equality.
                        if (topicField.ControlType.Contains("List Box"))
                        {
                            topicInfo.ControlType = "List Box";
                            // Only exact "List Box" rows become options, so the header row is not
                            // listed. ListValues gets one entry per option with Value "0" for the
                            // client to overwrite. The ListHeader lookup expects a "List Box
                            // Header" row with the same KeyName to exist, because its ControlName
                            // is read straight off the result.
                            var listValue = allTicketFields
                                .Where(y => y.ControlType == "List Box" && y.KeyName == topicInfo.KeyName)
                                .OrderByDescending(x => x.IsSelected)
                                .Select(x => new FieldOption() { Name = x.FieldName, Id = x.TicketFieldTypeID.ToString(), Selected = x.IsSelected })
                                .ToList();
                            topicInfo.Options.AddRange(listValue);
                            var listValues = listValue.Select(x => new ListOption() { Value = "0", Id = x.Id, Name = x.Name }).ToList();
                            topicInfo.ListValues.AddRange(listValues);
                            topicInfo.ListHeader = allTicketFields.FirstOrDefault(y => y.ControlType == "List Box Header" && y.KeyName == topicInfo.KeyName).ControlName;
                        }

                        // These two checks test KeyName, not control type, so they add to whatever
                        // options the control-type branches produced. Priorities go into OptionsEx
                        // so that each one can carry its DueDateDays.
                        if (topicInfo.KeyName == "TicketPriorityID")
                        {
                            var priorities = ticketPriority
                                .Select(x => new FieldOptionEx()
                                {
                                    Name = x.Name,
                                    Id = x.TicketPriorityID.ToString(),
                                    Selected = x.IsSelected,
                                    DueDateDays = x.DueDate
                                })
                                .ToList();
                            topicInfo.OptionsEx.AddRange(priorities);
                        }

                        // Status options go into the ordinary Options list, ordered with
                        // preselected statuses first as loaded above.
                        if (topicInfo.KeyName == "TicketStatusID")
                        {
                            var status = ticketStatus
                                .Select(x => new FieldOption()
                                {
                                    Name = x.Name,
                                    Id = x.TicketStatusID.ToString(),
                                    Selected = x.IsSelected
                                })
                                .ToList();
                            topicInfo.Options.AddRange(status);
                        }

                        // Keys are unique within a topic because fields was already reduced to one
                        // row per KeyName.
                        topics.Add(topicInfo.KeyName, topicInfo);
                    }

                    // A client-only field that carries a new GUID per topic per call. SaveTicket
                    // reads it back and uses it as the name of the topic's folder under
                    // Uploads\Temp. After the insert, moveNewAttachmentFolderToDoc renames that
                    // folder to Uploads\Docs\<TicketID>.
                    var referenceIdField = new TicketFieldTypeDto()
                    {
                        KeyName = "ReferenceId",
                        ControlName = "ReferenceId",
                        TicketTopicID = topic.TicketTopicID,
                        Value = Guid.NewGuid().ToString()
                    };

                    topics.Add("ReferenceId", referenceIdField);

                    // When two active topics share a Name, only the first topic's fields are kept
                    // and the later ones are dropped.
                    if (!data.ContainsKey(topic.Name))
                        data.Add(topic.Name, topics);
                }

                return data;
            }
        }

        /// <summary>
        /// Ids are returned as strings, which matches the string Ids that the layout builders put
        /// into status options.
        /// </summary>
        public async Task<IEnumerable<TicketStatusDto>> GetTicketStatus()
        {
            using (var _jalredexDb = new Ralteto_DatabaseEntities())
                return await _jalredexDb.TicketStatus
                    .Select(x => new TicketStatusDto
                    {
                        TicketStatusID = x.TicketStatusID.ToString(),
                        Name = x.Name,
                        Selected = x.IsSelected
                    }).ToListAsync();
        }

        /// <summary>
        /// Same as GetTicketStatus, with each priority's DueDate carried along.
        /// </summary>
        public async Task<IEnumerable<TicketPriorityDto>> GetTicketPriorities()
        {
            using (var _jalredexDb = new Ralteto_DatabaseEntities())
                return await _jalredexDb.TicketPriorities
                    .Select(x => new TicketPriorityDto
                    {
                        TicketPriorityID = x.TicketPriorityID.ToString(),
                        Name = x.Name,
                        Selected = x.IsSelected,
                        DueDate = x.DueDate
                    }).ToListAsync();
        }

        /// <summary>
        /// Public entry point. All the work is done in SaveTicket.
        /// </summary>
        public IEnumerable<TicketResult> AddTicket(NewTicketDto newTickets, string hostUrl)
        {
            return SaveTicket(newTickets, hostUrl);
        }




        /// <summary>
        /// Expects the layout produced by GetAllTicketTypeTopicInfoByTicketTypeId, with values
        /// filled in. Each topic becomes one TicketDataTest header row plus detail rows. One insert
        /// procedure call then creates all of the tickets together and returns one TicketResult per
        /// ticket. Attachments, the survey email, knowledge-base drafts and escalation emails all
        /// follow from those results.
        /// </summary>
        private IEnumerable<TicketResult> SaveTicket(NewTicketDto newTickets, string hostUrl)
        {
            var results = new List<TicketResult>();
            var ticketData = new List<TicketDataTest>();
            var ticketDetailsData = new List<TicketDetailsDataTest>();
            var escalateTo = string.Empty;
            // Maps each topic id to that topic's ReferenceId GUID, which names its temp upload
            // folder. Add throws ArgumentException on a repeated key, so every submitted topic
            // must carry a distinct TicketTopicID on its ReferenceId field.
            var dictionary = new Dictionary<int, string>();
            foreach (var topic in newTickets.Topics)
            {
                var notes = string.Empty;
                var resolution = string.Empty;
                var escalate = string.Empty;
                // default(DateTime), the minimum date, is stored when the topic has no DueDate
                // field.
                DateTime dueDate = new DateTime();
                int ticketPriorityId = 0;
                int ticketStatusId = 0;
                int ticketTopicId = 0;
                var surveyLink = string.Empty;
                foreach (KeyValuePair<string, TicketFieldTypeDto> pair in topic.Value)
                {
                    // Every field except ReferenceId overwrites the topic id. Detail rows built
                    // later in the same iteration read it after this assignment, so each detail
                    // row gets the topic id of its own field.
                    if (pair.Key != "ReferenceId")
                    {
                        ticketTopicId = pair.Value.TicketTopicID;
                    }

                    if (pair.Key == "ReferenceId")
                    {
                        dictionary.Add(pair.Value.TicketTopicID, pair.Value.Value);
                    }
                    else if (pair.Key == "Notes")
                    {
                        notes = pair.Value.Value;
                    }
                    else if (pair.Key == "Resolution")
                    {
                        resolution = pair.Value.Value;
                    }
                    else if (pair.Key == "Escalate")
                    {
                        escalate = pair.Value.Value;
                        escalateTo = escalate;
                    }
                    else if (pair.Key == "TicketPriorityID")
                    {
                        // Convert.ToInt32 returns 0 for a null string and throws FormatException
                        // for non-numeric text. A blank priority therefore becomes 0, while stray
                        // text aborts the whole save.
                        ticketPriorityId = Convert.ToInt32(pair.Value.Value);
                    }
                    else if (pair.Key == "TicketStatusID")
                    {
                        ticketStatusId = Convert.ToInt32(pair.Value.Value);
                    }
                    else if (pair.Key == "CreatedBy")
                    {
                        // The creator is taken from newTickets.UserName, so any submitted
                        // CreatedBy value is ignored.
                        continue;
                    }
                    else if (pair.Key == "DueDate")
                    {
                        // Parsing rules are described at ParseDueDate. A value that fits neither
                        // format falls through to a Unix time of 0.
                        dueDate = ParseDueDate(pair.Value.Value);
                    }
                    else if (pair.Key == "IsSurvey")
                    {
                        // "0" means unchecked. Any other value goes through Convert.ToBoolean,
                        // which accepts "true" or "false" in any case, returns false for null, and
                        // throws on values such as "1". A checked box creates the survey link
                        // here, and that link later triggers the survey email.
                        bool isChecked = false;
                        if (pair.Value.Value == "0")
                            isChecked = false;
                        else
                            isChecked = Convert.ToBoolean(pair.Value.Value);
                        if (isChecked)
                        {
                            surveyLink = SurveyHelper.GetSurveyLink();
                        }
                    }
                    else
                    {
                        TicketDetailsDataTest ticketDetail = null;
                        // Drop down, list box and JSON drop down fields each need their own row
                        // shape. Every other control stores its raw Value against its own
                        // TicketFieldTypeID.
                        if (pair.Value.ControlType == "Drop Down")
                        {
                            var value = pair.Value.Value;
                            // Model and QC Issue store the chosen reference-table id as Value,
                            // against the control's own TicketFieldTypeID rather than an option
                            // row's id.
                            if (pair.Value.ControlName == "Model")
                            {
                                ticketDetail = new TicketDetailsDataTest()
                                {
                                    TicketTopicID = ticketTopicId,
                                    FieldTypeID = pair.Value.TicketFieldTypeID,
                                    Value = value,
                                    CreatedBy = newTickets.UserName,
                                    UpdatedBy = newTickets.UserName
                                };
                                ticketDetailsData.Add(ticketDetail);
                            }
                            else if (pair.Value.ControlName == "QC Issue")
                            {
                                ticketDetail = new TicketDetailsDataTest()
                                {
                                    TicketTopicID = ticketTopicId,
                                    FieldTypeID = pair.Value.TicketFieldTypeID,
                                    Value = value,
                                    CreatedBy = newTickets.UserName,
                                    UpdatedBy = newTickets.UserName
                                };
                                ticketDetailsData.Add(ticketDetail);
                            }
                            else
                            {
                                // Other drop downs submit comma-separated option ids. The first id
                                // becomes FieldTypeID and the full string is kept as Value. For
                                // example, "41,43" gives FieldTypeID 41 and Value "41,43". An
                                // empty value falls back to the control's own TicketFieldTypeID
                                // with Value "".
                                value = string.IsNullOrWhiteSpace(value) ? "" : value;
                                var ddlValues = value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                var fieldTypeId = ddlValues.Count() == 0 ? Convert.ToString(pair.Value.TicketFieldTypeID) : ddlValues[0];
                                ticketDetail = new TicketDetailsDataTest()
                                {
                                    TicketTopicID = ticketTopicId,
                                    FieldTypeID = Convert.ToInt32(fieldTypeId),
                                    Value = value,
                                    CreatedBy = newTickets.UserName,
                                    UpdatedBy = newTickets.UserName
                                };
                                ticketDetailsData.Add(ticketDetail);
                            }
                        }
                        else if (pair.Value.ControlType == "List Box")
                        {
                            // One detail row is written per list entry. An id that does not parse
                            // leaves FieldTypeID at 0 instead of throwing.
                            foreach (var ddlValue in pair.Value.ListValues)
                            {
                                int ddlId = 0;
                                int.TryParse(ddlValue.Id, out ddlId);
                                ticketDetail = new TicketDetailsDataTest()
                                {
                                    TicketTopicID = ticketTopicId,
                                    FieldTypeID = ddlId,
                                    Value = ddlValue.Value,
                                    CreatedBy = newTickets.UserName,
                                    UpdatedBy = newTickets.UserName
                                };
                                ticketDetailsData.Add(ticketDetail);
                            }
                        }
                        else if (pair.Value.ControlType == "Drop Down Json")
                        {
                            // Stores the whole Options list, selection flags included, as JSON.
                            // GetTicketTopicDetails deserializes it to rebuild the control exactly
                            // as it was saved.
                            ticketDetail = new TicketDetailsDataTest()
                            {
                                TicketTopicID = ticketTopicId,
                                FieldTypeID = pair.Value.TicketFieldTypeID,
                                Value = JsonConvert.SerializeObject(pair.Value.Options),
                                CreatedBy = newTickets.UserName,
                                UpdatedBy = newTickets.UserName
                            };
                            ticketDetailsData.Add(ticketDetail);
                        }
                        else
                        {
                            ticketDetail = new TicketDetailsDataTest()
                            {
                                TicketTopicID = ticketTopicId,
                                FieldTypeID = pair.Value.TicketFieldTypeID,
                                Value = pair.Value.Value,
                                CreatedBy = newTickets.UserName,
                                UpdatedBy = newTickets.UserName
                            };
                            ticketDetailsData.Add(ticketDetail);
                        }
                    }
                }

                // Built after all fields of the topic have been read. The topic id is whatever the
                // last non-ReferenceId field carried.
                var ticket = new TicketDataTest()
                {
                    TicketTopicID = ticketTopicId,
                    TicketPriorityID = ticketPriorityId,
                    TicketStatusID = ticketStatusId,
                    Notes = notes,
                    Resolution = resolution,
                    EscalateTo = escalate,
                    DueDate = dueDate,
                    SurveyLink = surveyLink
                };
                ticketData.Add(ticket);
            }

            // A procedure parameter object passed through EntityFrameworkExtras. The two lists go
            // in as table-valued data in a single call, so all topics are inserted together.
            var tickets = new UspInsertTicket()
            {
                TicketContactId = newTickets.CustomerContactId,
                TicketContactModeID = newTickets.ContactModeId,
                TicketTypeID = newTickets.TicketTypeId,
                CreatedBy = newTickets.UserName,
                TicketData = ticketData,
                TicketDetailsData = ticketDetailsData,
                IsVerifiedContact = newTickets.isVerifiedContact
            };

            try
            {

                // Opens a plain DbContext on the generated context's connection string and runs
                // the insert procedure through it. The results are materialized before either
                // context is disposed.
                using (var _jalredexDb = new Ralteto_DatabaseEntities())
                {
                    using (DbContext _jalredexDataContext = new DbContext(_jalredexDb.Database.Connection.ConnectionString))
                    {
                        results = _jalredexDataContext.Database.ExecuteStoredProcedure<TicketResult>(tickets).ToList();
                        // Each result row identifies its topic. EscalateTo and Notes are copied
                        // from the first header row with that topic id, so the escalation emails
                        // below can use them without another read.
                        foreach (TicketResult ticket in results)
                        {
                            var topicTicketData = ticketData.Where(t => t.TicketTopicID == ticket.TicketTopicId).FirstOrDefault();
                            if (topicTicketData != null)
                            {
                                ticket.EscalateTo = topicTicketData.EscalateTo;
                                ticket.Notes = topicTicketData.Notes;
                            }
                        }
                    }
                }
                // This runs after the insert because the destination folder is named after the new
                // TicketID. The move itself happens on background tasks, so this call returns
                // before any folder has been moved.
                moveNewAttachmentFolderToDoc(results, dictionary, tickets.CreatedBy);
                //send email for survey
                if (results.Count > 0 && ticketData.Where(x => !string.IsNullOrWhiteSpace(x.SurveyLink)).ToList().Count > 0)
                {
                    // Sent when any topic asked for a survey. SendEmailOnAddTicket looks up only
                    // the first ticket number and sends one notification per row that lookup
                    // returns.
                    SendEmailOnAddTicket(results.Select(x => x.TicketNumber).ToList());
                }

                // Drafts knowledge-base articles only for ticket type 5, and only for header rows
                // whose topic is 25 or 26.
                if (results.Count > 0 && newTickets.TicketTypeId == 5)
                {
                    var tickets_resolution = ticketData.Where(x => x.TicketTopicID == 25 || x.TicketTopicID == 26).ToList();
                    if (tickets_resolution.Count > 0)
                    {
                        AddToKBWithoutCategory(tickets_resolution, ticketDetailsData);
                    }
                }

                if (results.Count > 0)
                {
                    foreach (TicketResult result in results)
                    {
                        if (!string.IsNullOrEmpty(result.EscalateTo))
                        {
                            var emailTo = GetUserEmailbyUsername(result.EscalateTo);
                            if (!string.IsNullOrEmpty(emailTo))
                            {
                                // Each escalation email is sent on an unawaited task, so the
                                // method returns before the emails go out, and any exceptions
                                // inside the task do not reach the caller. The foreach variable is
                                // a fresh variable each iteration, so each closure sees its own
                                // result. The ${TicketNumber} placeholder in hostUrl is replaced
                                // per ticket.
                                var task = Task.Factory.StartNew(() =>
                                {
                                    SendEmailOnEscalation(result.TicketNumber, result.EscalateTo, emailTo, result.Notes, newTickets.UserName, hostUrl.Replace("${TicketNumber}", result.TicketNumber));
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A bare throw rethrows the original exception with its stack intact.
                throw;
            }
            return results;
        }

        /// <summary>
        /// Lists the files in one directory. Spaces in file names become underscores, FileSize is
        /// always 1, CreatedOn is the local date, and the list is sorted by the adjusted name.
        /// DirectoryInfo.GetFiles throws DirectoryNotFoundException when the folder does not exist.
        /// </summary>
        public List<TicketAttachment> getTempFileAttachments(string fileDirectory, string uploadedBy)
        {
            DirectoryInfo info = new DirectoryInfo(fileDirectory);

            List<TicketAttachment> files = new List<TicketAttachment>();
            foreach (var item in info.GetFiles())
            {
                TicketAttachment file = new TicketAttachment();
                file.Filename = item.Name.Replace(" ", "_");
                file.FileSize = 1;
                file.CreatedOn = DateTime.Now.Date;
                file.UploadedBy = uploadedBy;
                files.Add(file);
            }

            files = files.OrderBy(x => x.Filename).ToList();
            return files;
        }




        /// <summary>
        /// For each inserted ticket whose topic has a non-empty ReferenceId, the method schedules a
        /// background move of Uploads\Temp\&lt;ReferenceId&gt; to Uploads\Docs\&lt;TicketID&gt;. It
        /// then records the moved files as attachments. Failures inside the task are written to the
        /// error log instead of being thrown.
        /// </summary>
        private void moveNewAttachmentFolderToDoc(List<TicketResult> ticketResult, Dictionary<int, string> topicReference,string uploadedBy)
        {
            using (var _jalredexDb = new Ralteto_DatabaseEntities())
            {
                foreach (var result in ticketResult)
                {
                    string tempFolder;
                    if (topicReference.TryGetValue(result.TicketTopicId, out tempFolder))
                    {
                        if (!string.IsNullOrEmpty(tempFolder))
                        {
                            // GetFullPath keeps the trailing separator. Because of that, the
                            // prefix test below can only match at a folder boundary, so a sibling
                            // folder such as "Temp2" is not treated as being inside "Temp".
                            var tempRoot = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Uploads\\Temp\\"));
                            var sourceDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Uploads\\Temp\\" + tempFolder);
                            var destinationDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Uploads\\Docs\\" + result.TicketID.ToString());
                            // Creates the parent Docs folder before the move, because
                            // Directory.Move needs the destination's parent to exist.
                            // CreateDirectory does nothing when the folder is already there.
                            Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Uploads\\Docs"));
                            var task = Task.Factory.StartNew(() =>
                            {
                                try
                                {
                                    var fullSourceDir = Path.GetFullPath(sourceDir);
                                    // The source is resolved to a full path and moved only if it
                                    // sits strictly inside the temp root and exists. For example,
                                    // a reference of "..\Docs\7" resolves outside Temp and is
                                    // skipped. A reference that resolves to Temp itself fails the
                                    // length check.
                                    if (fullSourceDir.StartsWith(tempRoot, StringComparison.OrdinalIgnoreCase)
                                        && fullSourceDir.Length > tempRoot.Length
                                        && Directory.Exists(fullSourceDir))
                                    {
                                        // An existing destination folder is left untouched. In
                                        // that case no files move and no attachment rows are
                                        // written for that ticket.
                                        if (!Directory.Exists(destinationDir))
                                        {
                                            Directory.Move(fullSourceDir, destinationDir);
                                            // Runs only after a successful move, so the rows
                                            // describe the files now sitting in the Docs folder.
                                            UpdateAttachmentsDetails(result,uploadedBy);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    new ErrorLogRepository().LogError(new ErrorLog { ErrorDTM = DateTime.UtcNow, UserId = uploadedBy, ExceptionType = ex.ToString(), ExceptionMsg = ex.Message, StackTrace = ex.StackTrace, AppURL = "", OccurredOn = DateTime.UtcNow });
                                }

                            });
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Writes one TicketAttachment row per file in the ticket's Docs folder, with the same name
        /// and size rules as getTempFileAttachments. SaveChanges runs per file, so rows saved
        /// before a failure stay saved. The failure itself is logged, not thrown.
        /// </summary>
        private void UpdateAttachmentsDetails(TicketResult ticketResult, string uploadedBy)
        {
            using (var _jalredexDb = new Ralteto_DatabaseEntities())
            {
                try
                {
                    var destinationDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Uploads\\Docs\\" + ticketResult.TicketID.ToString());
                    DirectoryInfo dir = new DirectoryInfo(destinationDir);
                    if (Directory.Exists(destinationDir))
                    {
                       foreach (var item in dir.GetFiles())
                        {
                            TicketAttachment file = new TicketAttachment();
                            file.Filename = item.Name.Replace(" ", "_");
                            file.FileSize = 1;
                            file.CreatedOn = DateTime.Now.Date;
                            file.TicketID = Convert.ToInt32(ticketResult.TicketID);
                            file.UploadedBy = uploadedBy;
                            _jalredexDb.TicketAttachments.Add(file);
                            _jalredexDb.SaveChanges();
                        }


                    }

                }
                catch (Exception ex)
                {
                    new ErrorLogRepository().LogError(new ErrorLog { ErrorDTM = DateTime.UtcNow, UserId = uploadedBy, ExceptionType = ex.ToString(), ExceptionMsg = ex.Message, StackTrace = ex.StackTrace, AppURL = "", OccurredOn = DateTime.UtcNow });
                }

            }
        }

        /// <summary>
        /// Used on the insert path. For each header row, the method finds the detail rows whose
        /// FieldTypeID matches the topic's "AddtoKnowledgeBase" and "Issue" fields. When the flag
        /// reads "true" in any case, it posts a draft article: the Issue value is the title and SEF
        /// name, the resolution is the content, and the topic name is the category. Both detail
        /// rows must exist, because their Value is read directly.
        /// </summary>
        private void AddToKBWithoutCategory(List<TicketDataTest> ticketsData, List<TicketDetailsDataTest> ticketDetailsData)
        {
            foreach (var item in ticketsData)
            {
                int fieldTypeIdKB = GetTicketFieldTypeID(item.TicketTopicID, "AddtoKnowledgeBase");
                var addToKB = ticketDetailsData.FirstOrDefault(x => x.TicketTopicID == item.TicketTopicID && x.FieldTypeID == fieldTypeIdKB);
                if (addToKB.Value.ToLower() == "true")
                {
                    var fieldTypeId = GetTicketFieldTypeID(item.TicketTopicID, "Issue");
                    var issue = ticketDetailsData.FirstOrDefault(x => x.TicketTopicID == item.TicketTopicID && x.FieldTypeID == fieldTypeId);
                    var ticketTopic = GetTopics().FirstOrDefault(x => x.TicketTopicID == item.TicketTopicID).Name;

                    ArticleViewModel articleModel = new ArticleViewModel();
                    articleModel.IsDraft = true;
                    articleModel.Author = issue.CreatedBy;
                    articleModel.Category = new CategoryViewModel() { Name = ticketTopic, SefName = ticketTopic };
                    articleModel.Title = issue.Value;
                    articleModel.SefName = issue.Value;
                    articleModel.Content = item.Resolution;
                    articleModel.Created = DateTime.UtcNow;
                    articleModel.Edited = DateTime.UtcNow;

                    PostArticleKB(articleModel);
                }
            }
        }

        /// <summary>
        /// Used on the update path. The topic is taken from the first detail row, so the list must
        /// not be empty. Unlike the insert overload, this one sets CategoryId 1, sets no SEF names,
        /// and names the category from the caller's topic name.
        /// </summary>
        private void AddToKBWithoutCategory(string resolution, List<TicketDetailsData> ticketDetailsData, string topicName)
        {
            var ticketTopicId = ticketDetailsData.FirstOrDefault().TicketTopicID;
            int fieldTypeIdKB = GetTicketFieldTypeID(ticketTopicId, "AddtoKnowledgeBase");
            var addToKB = ticketDetailsData.Where(x => x.TicketTopicID == ticketTopicId && x.FieldTypeID == fieldTypeIdKB).FirstOrDefault();
            if (addToKB.Value.ToLower() == "true")
            {
                var fieldTypeId = GetTicketFieldTypeID(ticketTopicId, "Issue");
                var issue = ticketDetailsData.Where(x => x.TicketTopicID == ticketTopicId && x.FieldTypeID == fieldTypeId).FirstOrDefault();

                ArticleViewModel articleModel = new ArticleViewModel();
                articleModel.IsDraft = true;
                articleModel.Author = issue.CreatedBy;
                articleModel.CategoryId = 1;
                articleModel.Category = new CategoryViewModel() { Name = topicName};
                articleModel.Title = issue.Value;
                articleModel.Content = resolution;
                articleModel.Created = DateTime.UtcNow;
                articleModel.Edited = DateTime.UtcNow;

                PostArticleKB(articleModel);
            }
        }

        /// <summary>
        /// Returns the TicketFieldTypeID of the first active row with this topic and KeyName, or 0
        /// when there is none. Callers then look for detail rows with FieldTypeID 0.
        /// </summary>
        private int GetTicketFieldTypeID(int topicId, string keyName)
        {
            int fieldTypeID = 0;
            using (var _jalredexDb = new Ralteto_DatabaseEntities())
            {
                var fieldStatus = _jalredexDb.TicketFieldTypes.Where(x => x.IsActive == true && x.TicketTopicID == topicId && x.KeyName == keyName).FirstOrDefault();
                if (fieldStatus != null)
                    fieldTypeID = fieldStatus.TicketFieldTypeID;
            }
            return fieldTypeID;
        }

        /// <summary>
        /// Creates and disposes one HttpClient per call. The base address comes from the "KB" app
        /// setting, and the request sends the model as JSON. Result blocks the calling thread until
        /// the response arrives. The method returns nothing and does not throw for a non-success
        /// status.
        /// </summary>
        private void PostArticleKB(ArticleViewModel model)
        {
            using var client = new HttpClient();
            client.BaseAddress = new Uri(ConfigurationManager.AppSettings["KB"]);
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.Authorization = _authorization;
            var modelJSON = JsonConvert.SerializeObject(model);
            HttpContent content = new StringContent(modelJSON, Encoding.UTF8, "application/json");
            using HttpResponseMessage response = client.PostAsync("api/Article/PostKB", content).Result;
            if (response.IsSuccessStatusCode)
            {
                response.EnsureSuccessStatusCode();
            }
        }

        /// <summary>
        /// First tries DateTime.TryParse with the current culture. If that leaves the minimum date,
        /// the method reads the first ten characters as Unix seconds. For example, a 13-digit
        /// millisecond value is cut to its seconds part. Text that fits neither format becomes a
        /// Unix time of 0. A real value on the minimum date also takes the Unix path.
        /// </summary>
        private DateTime ParseDueDate(string value)
        {
            DateTime outDate;
            DateTime.TryParse(value, out outDate);
            if (outDate.Date == DateTime.MinValue.Date)
            {
                long unixDateTime = 0;
                long.TryParse(value.Substring(0, Math.Min(10, value.Length)), out unixDateTime);
                outDate = DateHelper.UnixTimeStampToDateTime(unixDateTime);
            }

            return outDate;
        }

        /// <summary>
        /// Only the first number in the list is looked up. One notification is sent per row the
        /// info procedure returns for that number. An empty list passes null to the procedure.
        /// </summary>
        public void SendEmailOnAddTicket(List<string> ticketNumbers)
        {

            var tickets = GetTicketInfo(ticketNumbers.FirstOrDefault());

            foreach (uspGetTicketInfo_Result item in tickets)
            {
                INotification emailNotification = new EmailNotification();
                emailNotification.SendNotification(item);
            }
        }

        /// <summary>
        /// Unlike SendEmailOnAddTicket, this keeps only the row whose TicketNumber matches exactly.
        /// If there is no such row, null goes to SendNotification.
        /// </summary>
        public void SendSurveyEmail(string ticketNumber)
        {
           uspGetTicketInfo_Result item =  GetTicketInfo(ticketNumber).Where(x => x.TicketNumber == ticketNumber).FirstOrDefault(); 
          
            INotification emailNotification = new EmailNotification();
                emailNotification.SendNotification(item);
            
        }

        /// <summary>
        /// Looks up the ticket row the same way as SendSurveyEmail, then passes the escalation
        /// details and the link through to the notification class.
        /// </summary>
        public void SendEmailOnEscalation(string ticketNumber, string escalateTo, string emailto, string notes, string userName, string hostUrl)
        {
            uspGetTicketInfo_Result item = GetTicketInfo(ticketNumber).Where(x => x.TicketNumber == ticketNumber).FirstOrDefault(); 
            INotification emailNotification = new EmailNotification();
            emailNotification.SendNotificationForEscalte(item, escalateTo, emailto, notes, userName, hostUrl);
        }

        /// <summary>
        /// oldComment defaults to empty. UpdateComments passes the previous text for the direct
        /// recipient but not for followers.
        /// </summary>
        public void SendEmailonTicketComment(string ticketNumber,string emailto, string owner, string escalateTo, string notes, string comment, string oldComment="")
        {
            uspGetTicketInfo_Result item = GetTicketInfo(ticketNumber).Where(x => x.TicketNumber == ticketNumber).FirstOrDefault(); 
            INotification emailNotification = new EmailNotification();
            emailNotification.SendEmailonComment(item, emailto, owner, escalateTo, notes, comment, oldComment);
        }

        /// <summary>
        /// Same lookup pattern. The deleted comment's text is passed in because the row is gone by
        /// the time this runs.
        /// </summary>
        public void SendEmailonTicketCommentDelete(string ticketNumber, string emailto, string owner, string escalateTo, string notes, string comment)
        {
            uspGetTicketInfo_Result item = GetTicketInfo(ticketNumber).Where(x => x.TicketNumber == ticketNumber).FirstOrDefault();
            INotification emailNotification = new EmailNotification();
            emailNotification.SendEmailonCommentDelete(item, emailto, owner, escalateTo, notes, comment);
        }

        /// <summary>
        /// Unlike the list overload, this takes the number directly. It still sends one
        /// notification per returned row, with no filter on ticket number.
        /// </summary>
        public void SendEmailOnAddTicket(string ticketNumber)
        {

            var tickets = GetTicketInfo(ticketNumber);

            foreach (uspGetTicketInfo_Result item in tickets)
            {
                INotification emailNotification = new EmailNotification();
                emailNotification.SendNotification(item);
            }
        }

        /// <summary>
        /// Materializes the procedure result before the context is disposed, so callers can
        /// enumerate it freely.
        /// </summary>
        private static List<uspGetTicketInfo_Result> GetTicketInfo(string ticketNumber)
        {
            List<uspGetTicketInfo_Result> tickets;
            using (var _jalredexDb = new Ralteto_DatabaseEntities())
            {
                tickets = _jalredexDb.uspGetTicketInfo(ticketNumber).ToList();
            }

            return tickets;
        }


        /// <summary>
        /// Reads two result sets from one procedure: ticket rows first, stored field values last.
        /// It turns them into the DTO that the edit screen and UpdateTicketInfo both use. Returns
        /// null when no ticket row comes back. The nullable id columns read with .Value must be
        /// present.
        /// </summary>
        public TicketDetailsDto GetTicketDetails(string ticketNumber, string currentUser)
        {
            List<uspGetTicketDetailsTest_Result> ticketInfo;
            List<TicketFieldTypeResult> ticketTopicInfo;
            using (var _jalredexDb = new Ralteto_DatabaseEntities())
            {
                var result = _jalredexDb.MultipleResults( "[TTS].[uspGetTicketDetailsTest]", ticketNumber)
                .With<uspGetTicketDetailsTest_Result>()
                .With<TicketFieldTypeResult>()
                .Execute();
                // The first set holds ticket rows and the last holds field values. Only the first
                // ticket row is used below.
                ticketInfo = result.FirstOrDefault() as List<uspGetTicketDetailsTest_Result>;
                ticketTopicInfo = result.LastOrDefault() as List<TicketFieldTypeResult>;
            }
            var tickDetails = ticketInfo.FirstOrDefault();

            if (tickDetails != null)
            {
                TicketDetailsDto model = new TicketDetailsDto();
                model.Topics = GetTicketTopicDetails(tickDetails, ticketTopicInfo);
                // Assigned again further down, where a null CreatedDate becomes an empty string.
                // The later assignment is the one that stays.
                model.CreatedDate = tickDetails.CreatedDate.ToString();
                model.CustomerContact = new CustomerContactDto()
                {
                    CustomerContactID = tickDetails.CustomerContactID,
                    CompanyName = tickDetails.CompanyName,
                    CustomerID = tickDetails.CustomerID,
                    ExternalCustomerID = tickDetails.ExternalCustomerID,
                    ContactFirstName = tickDetails.ContactFirstName,
                    ContactLastName = tickDetails.ContactLastName,
                    Email = tickDetails.Email,
                    PhoneNumber = tickDetails.PhoneNumber
                };
                model.TicketTypeId = tickDetails.TicketTypeID;
                model.TicketId = tickDetails.TicketID.Value;
                model.TicketNumber = tickDetails.TicketNumber;
                model.TopicName = tickDetails.TicketTopic;
                model.TopicId = tickDetails.TicketTopicID.Value;
                model.ContactModeId = tickDetails.ContactModeID;
                model.EscalateDate = tickDetails.EscalateDate.HasValue ? tickDetails.EscalateDate.Value.ToShortDateString() : string.Empty;
                model.TicketTypeName = tickDetails.TicketTypeName;
                model.TopicKeyName = tickDetails.TopicKeyName;
                model.UpdatedBy = tickDetails.UpdatedBy;
                // UpdateTicketInfo later parses this string with DateTime.Parse. A null column
                // therefore becomes the empty string here, and that string later fails that parse.
                model.UpdatedDate = tickDetails.UpdatedDate.HasValue ? tickDetails.UpdatedDate.Value.ToString() : string.Empty;
                model.CreatedDate = tickDetails.CreatedDate.HasValue ? tickDetails.CreatedDate.Value.ToString() : string.Empty;
                // Other active tickets under the same header, not including this one. Following is
                // worked out for the user who is viewing the ticket.
                model.RelatedTickets = GetRelatedTickets(tickDetails.TicketHeaderID.Value, ticketNumber);
                model.Following = IsTicketFollowed(ticketNumber, currentUser);
                model.isVerifiedContact = tickDetails.isVerifiedContact;
                return model;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Rebuilds the new-ticket layout for the ticket's single topic and fills in stored values.
        /// The outer key is TopicKeyName, not topic Name, and UpdateTicketInfo indexes it the same
        /// way. There is no ReferenceId entry. List box controls keep their stored ControlType, and
        /// IsDisabled and IsEnabledOnEscalate are not copied.
        /// </summary>
        private Dictionary<string, Dictionary<string, TicketFieldTypeDto>> GetTicketTopicDetails(uspGetTicketDetailsTest_Result details, List<TicketFieldTypeResult> ticketTopicDetails)
        {
            var models = _modelRepo.Models();

            using (var _jalredexDb = new Ralteto_DatabaseEntities())
            {
                var ticketStatus = _jalredexDb.TicketStatus.OrderByDescending(x => x.IsSelected).ToList();
                var qcIssue = _jalredexDb.QCIssues.Where(x => x.IsActive == true).ToList().OrderBy(x => x.QCIssueID).ToList();
                var ticketPriority = _jalredexDb.TicketPriorities.OrderByDescending(x => x.IsSelected).ToList();

                var data = new Dictionary<string, Dictionary<string, TicketFieldTypeDto>>();

                var ticketFieldTypes = _jalredexDb.TicketFieldTypes.Where(x => x.IsActive == true);

                var topics = new Dictionary<string, TicketFieldTypeDto>();
                var allTicketFields = ticketFieldTypes.Where(x => x.TicketTopicID == details.TicketTopicID).ToList();

                var fields = allTicketFields.DistinctBy(x => x.KeyName).ToList();

                foreach (var topicField in fields)
                {
                    var topicInfo = new TicketFieldTypeDto()
                    {
                        Options = new List<FieldOption>(),
                        ListValues = new List<ListOption>(),
                        OptionsEx = new List<FieldOptionEx>(),
                        TicketFieldTypeID = topicField.TicketFieldTypeID,
                        TicketTopicID = topicField.TicketTopicID,
                        DataType = topicField.DataType,
                        ControlType = topicField.ControlType,
                        DisplayName = topicField.ControlName,
                        ControlName = topicField.ControlName,
                        KeyName = topicField.KeyName,
                        IsRequired = topicField.IsRequired
                    };

                    if (topicField.ControlType == "Drop Down")
                    {
                        // Model and QC Issue values are applied only when exactly one stored row
                        // matches the key. With no rows, Value becomes empty. With two or more,
                        // Value keeps the DTO's default.
                        var ticketValue = ticketTopicDetails.Where(x => x.KeyName == topicField.KeyName).ToList();
                        if (topicField.ControlName == "Model")
                        {
                            List<FieldOption> modelList = models
                               .Select(x => new FieldOption() { Name = x.Model, Id = x.Id.ToString(), Selected = x.IsSelected })
                               .OrderBy(x => x.Name)
                               .ToList();
                            topicInfo.Options.AddRange(modelList);

                            if (ticketValue != null && ticketValue.Count > 0)
                            {
                                if (ticketValue.Count == 1)
                                {
                                    topicInfo.TicketDetailsId = ticketValue.FirstOrDefault().TicketDetailsId;
                                    topicInfo.Value = ticketValue.FirstOrDefault().FieldValue == null ? string.Empty : ticketValue.FirstOrDefault().FieldValue;
                                    topicInfo.TicketFieldTypeID = ticketValue.FirstOrDefault().TicketFieldTypeID;
                                }
                            }
                            else
                                topicInfo.Value = string.Empty;
                        }
                        else if (topicField.ControlName == "QC Issue")
                        {
                            List<FieldOption> qcIssueList = qcIssue
                              .Select(x => new FieldOption() { Name = x.Name, Id = x.QCIssueID.ToString(), Selected = x.IsSelected })
                              .ToList();
                            topicInfo.Options.AddRange(qcIssueList);

                            if (ticketValue != null && ticketValue.Count > 0)
                            {
                                if (ticketValue.Count == 1)
                                {
                                    topicInfo.TicketDetailsId = ticketValue.FirstOrDefault().TicketDetailsId;
                                    topicInfo.Value = ticketValue.FirstOrDefault().FieldValue == null ? string.Empty : ticketValue.FirstOrDefault().FieldValue;
                                    topicInfo.TicketFieldTypeID = ticketValue.FirstOrDefault().TicketFieldTypeID;
                                }
                            }
                            else
                                topicInfo.Value = string.Empty;
                        }
                        else
                        {
                            if (topicField.ControlName == "Complaint Type")
                            {
                                // Options start unselected here, unlike the new-ticket layout. The
                                // stored ids below then mark which ones are selected.
                                var fieldList = allTicketFields
                                  .Where(y => y.ControlType == "Drop Down" && y.KeyName == topicInfo.KeyName)
                                  .OrderBy(x => x.UpdatedDate)
                                  .ThenBy(x => x.IsSelected)
                                  .Select(x => new FieldOption()
                                  {
                                      Name = x.FieldName,
                                      Id = x.TicketFieldTypeID.ToString(),
                                      Selected = false
                                  })
                                  .ToList();
                                topicInfo.Options.AddRange(fieldList);
                            }
                            else
                            {
                                var fieldList = allTicketFields
                                      .Where(y => y.ControlType == "Drop Down" && y.KeyName == topicInfo.KeyName)
                                      .OrderByDescending(x => x.IsSelected)
                                     .Select(x => new FieldOption()
                                     {
                                         Name = x.FieldName,
                                         Id = x.TicketFieldTypeID.ToString(),
                                         Selected = false
                                     })
                                     .ToList();

                                topicInfo.Options.AddRange(fieldList);
                            }

                            // The stored value is a comma-separated id list, and each id that
                            // matches an option is marked selected. For example, "41,43" against
                            // options 41, 42 and 43 selects 41 and 43. The pieces are not trimmed,
                            // so an id after ", " does not match.
                            if (ticketValue != null && ticketValue.Count > 0)
                            {
                                topicInfo.TicketDetailsId = ticketValue.FirstOrDefault().TicketDetailsId;
                                topicInfo.Value = ticketValue.FirstOrDefault().FieldValue;
                                topicInfo.TicketFieldTypeID = ticketValue.FirstOrDefault().TicketFieldTypeID;

                                var value = topicInfo.Value.Split(',').ToList();
                                foreach (var ddlValue in value)
                                {
                                    var match = topicInfo.Options.FirstOrDefault(o => o.Id == ddlValue);
                                    if (match != null)
                                        topicInfo.Options.Where(o => o.Id == ddlValue).FirstOrDefault().Selected = true;
                                }
                            }
                            else
                                topicInfo.Value = string.Empty;
                        }

                    }
                    else if (topicField.ControlType.Contains("List Box"))
                    {

                        // Options come from the metadata rows. ListValues come from the stored
                        // detail rows and carry their TicketDetailsId, so an update writes to the
                        // existing rows. With no stored rows, ListValues stays empty.
                        var listValue = allTicketFields
                            .Where(y => y.ControlType == "List Box" && y.KeyName == topicInfo.KeyName)
                            .OrderByDescending(x => x.IsSelected)
                            .Select(x => new FieldOption() { Name = x.FieldName, Id = x.TicketFieldTypeID.ToString(), Selected = x.IsSelected })
                            .ToList();
                        topicInfo.Options.AddRange(listValue);
                        var ticketValue = ticketTopicDetails.Where(x => x.KeyName == topicField.KeyName).ToList();
                        if (ticketValue != null && ticketValue.Count > 0)
                        {
                            var listValues = ticketValue.Select(x => new ListOption { Value = x.FieldValue, Id = x.TicketFieldTypeID.ToString(), Name = x.FieldName, TicketDetailsId = x.TicketDetailsId.ToString() }).ToList();
                            topicInfo.ListValues.AddRange(listValues);
                        }
                        topicInfo.ListHeader = allTicketFields.FirstOrDefault(y => y.ControlType == "List Box Header" && y.KeyName == topicInfo.KeyName).ControlName;
                    }
                    else if (topicField.ControlType == "Drop Down Json")
                    {

                        // Options are rebuilt only from the stored JSON. If no stored row exists,
                        // the list stays empty and the year list is not added back.
                        var ticketValue = ticketTopicDetails.Where(x => x.KeyName == topicField.KeyName).FirstOrDefault();

                        if (ticketValue != null)
                        {
                            topicInfo.TicketDetailsId = ticketValue.TicketDetailsId;
                            var listValues = JsonConvert.DeserializeObject<List<FieldOption>>(ticketValue.FieldValue);
                            topicInfo.Options.AddRange(listValues);
                        }
                    }
                    else
                    {
                        // Header-level keys take their values from the ticket row. IsSurvey is
                        // derived from whether a survey link exists, and ContactRequired is always
                        // "true". Any other key takes the first stored detail row with that
                        // KeyName.
                        if (topicField.KeyName == "Notes")
                        {
                            topicInfo.Value = details.Notes;
                        }
                        else if (topicField.KeyName == "Resolution")
                        {
                            topicInfo.Value = details.Resolution;
                        }
                        else if (topicField.KeyName == "Escalate")
                        {
                            topicInfo.Value = details.EscalateTo;
                        }
                        else if (topicField.KeyName == "TicketPriorityID")
                        {
                            topicInfo.Value = details.TicketPriorityID.ToString();
                            var priorities = ticketPriority
                                .Select(x => new FieldOptionEx()
                                {
                                    Name = x.Name,
                                    Id = x.TicketPriorityID.ToString(),
                                    Selected = x.IsSelected,
                                    DueDateDays = x.DueDate
                                })
                                .ToList();
                            topicInfo.OptionsEx.AddRange(priorities);
                        }
                        else if (topicField.KeyName == "TicketStatusID")
                        {
                            topicInfo.Value = details.TicketStatusID.ToString();
                            var status = ticketStatus
                                .Select(x => new FieldOption()
                                {
                                    Name = x.Name,
                                    Id = x.TicketStatusID.ToString(),
                                    Selected = x.IsSelected
                                })
                                .ToList();
                            topicInfo.Options.AddRange(status);
                        }
                        else if (topicField.KeyName == "CreatedBy")
                        {
                            topicInfo.Value = details.CreatedBy;
                        }
                        else if (topicField.KeyName == "DueDate")
                        {
                            // Written in the current culture's default format. UpdateTicketInfo
                            // reads it back with DateTime.TryParse when it compares due dates.
                            topicInfo.Value = details.DueDate.ToString();
                        }
                        else if (topicField.KeyName == "IsSurvey")
                        {

                            if (string.IsNullOrWhiteSpace(details.SurveyLink))
                                topicInfo.Value = "false";
                            else
                                topicInfo.Value = "true";
                        }
                        else if (topicField.KeyName == "ContactRequired")
                        {
                            topicInfo.Value = "true";
                        }
                        else
                        {
                            var ticketValue = ticketTopicDetails.Where(x => x.KeyName == topicField.KeyName).FirstOrDefault();
                            if (ticketValue != null)
                            {
                                topicInfo.TicketDetailsId = ticketValue.TicketDetailsId;
                                topicInfo.Value = ticketValue.FieldValue;
                            }
                        }
                    }

                    topics.Add(topicInfo.KeyName, topicInfo);
                }

                // Only one topic entry is added, keyed by the ticket's TopicKeyName.
                data.Add(details.TopicKeyName, topics);
                return data;
            }
        }

        /// <summary>
        /// Selects the numbers of active tickets with the same header id, then removes the current
        /// number. Remove takes out only the first occurrence.
        /// </summary>
        private List<string> GetRelatedTickets(int ticketHeaderId, string ticketNum)
        {
            List<string> tickets;
            using (var _jalredexDb = new Ralteto_DatabaseEntities())
            {
                tickets = _jalredexDb.Tickets.Where(x => x.TicketHeaderID == ticketHeaderId && x.IsActive == true).Select(x => x.TicketNumber).ToList();
            }

            if (tickets != null && tickets.Count > 0)
                tickets.Remove(ticketNum);
            return tickets;
        }


        /// <summary>
        /// Public entry point. The method returns false instead of throwing when anything fails.
        /// </summary>
        public bool UpdateTicket(TicketDetailsDto editTicket, string hostUrl)
        {
            return UpdateTicketInfo(editTicket, hostUrl);
        }

        /// <summary>
        /// Loads the stored ticket with GetTicketDetails and walks the submitted fields of the same
        /// topic. Along the way it builds detail rows and one audit entry per detected change. It
        /// writes through the update procedure only when at least one audit entry exists. After
        /// that come escalation follow-ups, emails, knowledge-base drafts and the survey email.
        /// Every exception ends in the outer catch, which logs it and returns false.
        /// </summary>
        private bool UpdateTicketInfo(TicketDetailsDto editTicket, string hostUrl)
        {
            bool returnValue = false;
            var ticketDetailsData = new List<TicketDetailsData>();
            var oldEscalateTo = string.Empty;
            var notes = string.Empty;
            var resolution = string.Empty;
            var escalate = string.Empty;
            int ticketPriorityId = 0;
            int ticketStatusId = 0;
            int topicId = 0;
            var auditData = new List<ActivityDataTest>();

            try
            {
                // Indexed by TopicKeyName, matching GetTicketTopicDetails. A missing key throws
                // KeyNotFoundException, which the outer catch turns into false.
                var ticketTopicDetails = editTicket.Topics[editTicket.TopicKeyName];
                var oldticketInformation = GetTicketDetails(editTicket.TicketNumber, editTicket.UpdatedBy);
                DateTime dueDate = new DateTime();
                string surveyLink = string.Empty;
                SurveyDto surveyRes = new SurveyDto();

                foreach (KeyValuePair<string, TicketFieldTypeDto> topicDetail in ticketTopicDetails)
                {
                    // Each submitted key must also exist in the stored layout. The old value is
                    // trimmed, and null or whitespace becomes empty, so every comparison below can
                    // call string methods on it.
                    string oldValue = string.IsNullOrWhiteSpace(oldticketInformation.Topics[editTicket.TopicKeyName][topicDetail.Key].Value) ? string.Empty : oldticketInformation.Topics[editTicket.TopicKeyName][topicDetail.Key].Value.Trim();
                    topicId = topicDetail.Value.TicketTopicID;
                    if (topicDetail.Key == "Notes")
                    {
                        notes = topicDetail.Value.Value;
                        if (notes != null)
                        {
                            // Notes, Resolution and Escalate are compared trimmed and
                            // case-insensitively, so a change in case or surrounding spaces alone
                            // adds no audit entry. A null new value is not audited, but it is
                            // still written as null.
                            if (oldValue.ToLower().Trim().CompareTo(notes.ToLower().Trim()) != 0)
                            {
                                auditData.Add(AuditHelper.AuditLog(editTicket, topicDetail, oldValue, notes, 2));
                            }
                        }
                    }
                    else if (topicDetail.Key == "Resolution")
                    {
                        resolution = topicDetail.Value.Value;
                        if (resolution != null)
                        {
                            if (oldValue.ToLower().Trim().CompareTo(resolution.ToLower().Trim()) != 0)
                            {
                                auditData.Add(AuditHelper.AuditLog(editTicket, topicDetail, oldValue, resolution, 2));
                            }
                        }
                    }
                    else if (topicDetail.Key == "Escalate")
                    {
                        escalate = topicDetail.Value.Value;
                        if (escalate != null)
                        {
                            if (oldValue.ToLower().Trim().CompareTo(escalate.ToLower().Trim()) != 0)
                            {
                                auditData.Add(AuditHelper.AuditLog(editTicket, topicDetail, oldValue, escalate, 2));
                            }
                        }
                        // Kept for after the update. It decides whether escalation follow-ups run
                        // and whom UpdateFollowing adds as a follower.
                        oldEscalateTo = oldValue;
                    }
                    else if (topicDetail.Key == "TicketPriorityID")
                    {
                        // Compares the old id and the new id as raw strings, ordinal and
                        // case-sensitive. The audit records the option names from OptionsEx, and
                        // only when the old id still exists among the stored options.
                        ticketPriorityId = topicDetail.Value.Value != null ? Convert.ToInt32(topicDetail.Value.Value) : 0;
                        if (!oldValue.Equals(topicDetail.Value.Value))
                        {
                            var oldPriorityValue = oldticketInformation.Topics[editTicket.TopicKeyName][topicDetail.Key].OptionsEx.FirstOrDefault(x => x.Id == oldValue);
                            var newPriorityValue = topicDetail.Value.OptionsEx.FirstOrDefault(x => x.Id == topicDetail.Value.Value);
                            if (oldPriorityValue != null)
                                auditData.Add(AuditHelper.AuditLog(editTicket, topicDetail, oldPriorityValue.Name, newPriorityValue.Name, 3));
                        }
                    }
                    else if (topicDetail.Key == "TicketStatusID")
                    {
                        // Logged only when both the old and the new status ids match an option. An
                        // id outside the current list is still saved, but it produces no audit
                        // entry.
                        ticketStatusId = topicDetail.Value.Value != null ? Convert.ToInt32(topicDetail.Value.Value) : 0;
                        if (!oldValue.Equals(topicDetail.Value.Value))
                        {
                            var oldTicketStatus = oldticketInformation.Topics[editTicket.TopicKeyName][topicDetail.Key].Options.FirstOrDefault(x => x.Id == oldValue);
                            var newTicketStatus = topicDetail.Value.Options.FirstOrDefault(x => x.Id == topicDetail.Value.Value);
                            if (oldTicketStatus != null && newTicketStatus != null)
                                auditData.Add(AuditHelper.AuditLog(editTicket, topicDetail, oldTicketStatus.Name, newTicketStatus.Name, 4));
                        }
                    }
                    else if (topicDetail.Key == "DueDate")
                    {
                        // An empty new value leaves dueDate at the minimum date. Only the date
                        // parts are compared, so changing the time of day alone adds no audit
                        // entry.
                        if (!string.IsNullOrWhiteSpace(topicDetail.Value.Value))
                        {
                            dueDate = ParseDueDate(topicDetail.Value.Value);
                        }

                        DateTime oldDueDateParse = DateTime.MinValue;
                        DateTime.TryParse(oldValue, out oldDueDateParse);
                        if (oldDueDateParse.Date.CompareTo(dueDate.Date) != 0)
                        {
                            auditData.Add(AuditHelper.AuditLog(editTicket, topicDetail, oldValue, topicDetail.Value.Value, 2));
                        }

                    }
                    else if (topicDetail.Key == "CreatedBy")
                    {
                        continue;
                    }
                    else if (topicDetail.Key == "IsSurvey")
                    {
                        // Unlike SaveTicket, a blank value also counts as unchecked here. A link
                        // is created only when no survey exists yet, meaning a null result or a
                        // SurveyId of 0 or less. surveyRes is kept for the survey email step at
                        // the end.
                        bool isChecked = false;
                        if (topicDetail.Value.Value == "0" || string.IsNullOrWhiteSpace(topicDetail.Value.Value))
                            isChecked = false;
                        else
                            isChecked = Convert.ToBoolean(topicDetail.Value.Value);
                        if (isChecked)
                        {
                            surveyRes = _surveyRepo.GetSurvey(editTicket.TicketNumber);
                            if(surveyRes == null || surveyRes.SurveyId <= 0)
                            {
                                surveyLink = SurveyHelper.GetSurveyLinkByTicketNo(editTicket.TicketNumber);
                                auditData.Add(AuditHelper.AuditLog(editTicket, "Survey", string.Empty, surveyLink, 2));
                            }
                        }
                    }
                    else
                    {
                        TicketDetailsData ticketDetail = null;
                        if (topicDetail.Value.ControlType == "Drop Down")
                        {
                            string fieldValue = string.Empty;
                            var dropdownValue = topicDetail.Value.Value;
                            if (topicDetail.Value.ControlName == "Model")
                            {
                                ticketDetail = new TicketDetailsData()
                                {
                                    TicketDetailsId = topicDetail.Value.TicketDetailsId,
                                    TicketTopicID = topicId,
                                    FieldTypeID = topicDetail.Value.TicketFieldTypeID,
                                    Value = dropdownValue,
                                    CreatedBy = editTicket.UpdatedBy,
                                    UpdatedBy = editTicket.UpdatedBy
                                };
                                ticketDetailsData.Add(ticketDetail);
                                // Model and QC Issue are audited here using option names. oldValue
                                // is then cleared. That makes the shared comparison below see ""
                                // against the new ids: it splits both into zero name pieces, finds
                                // them equal and adds no second entry.
                                if (oldValue.ToLower().CompareTo(dropdownValue.ToLower()) != 0)
                                {
                                    var newValue = topicDetail.Value.Options.FirstOrDefault(x => x.Id == dropdownValue)?.Name ?? string.Empty;
                                    var oldValueText = string.Empty;
                                    if (!string.IsNullOrWhiteSpace(oldValue))
                                    {
                                        oldValueText = topicDetail.Value.Options.FirstOrDefault(x => x.Id == oldValue).Name;
                                    }
                                    oldValue = string.Empty;
                                    auditData.Add(AuditHelper.AuditLog(editTicket, topicDetail, oldValueText, newValue, 2));
                                }
                            }
                            else if (topicDetail.Value.ControlName == "QC Issue")
                            {
                                ticketDetail = new TicketDetailsData()
                                {
                                    TicketDetailsId = topicDetail.Value.TicketDetailsId,
                                    TicketTopicID = topicId,
                                    FieldTypeID = topicDetail.Value.TicketFieldTypeID,
                                    Value = dropdownValue,
                                    CreatedBy = editTicket.UpdatedBy,
                                    UpdatedBy = editTicket.UpdatedBy
                                };
                                ticketDetailsData.Add(ticketDetail);
                                if (oldValue.ToLower().CompareTo(dropdownValue.ToLower()) != 0)
                                {
                                    var newValue = topicDetail.Value.Options.FirstOrDefault(x => x.Id == dropdownValue)?.Name ?? string.Empty;
                                    var oldValueText = string.Empty;
                                    if (!string.IsNullOrWhiteSpace(oldValue))
                                    {
                                        oldValueText = topicDetail.Value.Options.Any(x => x.Id == oldValue) == false ? "" : topicDetail.Value.Options.Where(x => x.Id == oldValue).FirstOrDefault().Name;
                                    }
                                    oldValue = string.Empty;
                                    auditData.Add(AuditHelper.AuditLog(editTicket, topicDetail, oldValueText, newValue, 2));
                                }
                            }
                            else
                            {
                                // Turns the chosen ids into a display string. For example, ids
                                // "41,43" with names Red and Blue give "Red , Blue". The first id
                                // becomes FieldTypeID, as in SaveTicket, and the raw id string is
                                // stored as Value.
                                string[] values = dropdownValue.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                foreach (var ddlValue in values)
                                {
                                    if (string.IsNullOrWhiteSpace(fieldValue))
                                        fieldValue = topicDetail.Value.Options.FirstOrDefault(x => x.Id == ddlValue).Name;
                                    else
                                        fieldValue = $"{fieldValue} , {topicDetail.Value.Options.FirstOrDefault(x => x.Id == ddlValue).Name}";
                                }

                                var fieldTypeId = values.Count() == 0 ? Convert.ToString(topicDetail.Value.TicketFieldTypeID) : values[0];
                                ticketDetail = new TicketDetailsData()
                                {
                                    TicketDetailsId = topicDetail.Value.TicketDetailsId,
                                    TicketTopicID = topicId,
                                    FieldTypeID = Convert.ToInt32(fieldTypeId),
                                    Value = dropdownValue,
                                    CreatedBy = editTicket.UpdatedBy,
                                    UpdatedBy = editTicket.UpdatedBy
                                };
                                ticketDetailsData.Add(ticketDetail);
                            }
                            // The whole old value is looked up as a single option id. A
                            // multi-select old value such as "41,43" finds no match and is logged
                            // as the raw ids.
                            var oldOptionName = oldValue;
                            if (!string.IsNullOrWhiteSpace(oldOptionName))
                            {
                                var option = topicDetail.Value.Options.FirstOrDefault(x => x.Id == oldValue);
                                if (option != null)
                                    oldOptionName = option.Name;
                            }
                            // Old id pieces are compared with new name pieces, first by count and
                            // then ordinally. For example, old "41" against new "43" named Blue
                            // gives ["41"] and ["Blue"]. The counts match, the sequences differ,
                            // and one entry is logged.
                            if (oldValue.ToLower().CompareTo(dropdownValue.ToLower()) != 0)
                            {
                                var oldValues = oldValue.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                var curValues = fieldValue.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                if (curValues.Count() != oldValues.Count())
                                {
                                    auditData.Add(AuditHelper.AuditLog(editTicket, topicDetail, oldOptionName, fieldValue, 2));
                                }
                                else
                                {
                                    if (!curValues.SequenceEqual(oldValues, StringComparer.Ordinal))
                                    {
                                        auditData.Add(AuditHelper.AuditLog(editTicket, topicDetail, oldOptionName, fieldValue, 2));
                                    }

                                }
                            }
                        }
                        else if (topicDetail.Value.ControlType.Contains("List Box"))
                        {
                            // Each submitted list entry is matched to its stored entry by Id, and
                            // each changed value is logged with the label "<option name> <list
                            // header>". Nothing is compared on a first save, when the stored list
                            // is empty. Each submitted Id must exist in the stored list once it
                            // has entries.
                            var itemName = topicDetail.Value.ListHeader;

                            var orgListValues = oldticketInformation.Topics[editTicket.TopicKeyName][topicDetail.Key].ListValues;
                            foreach (var ddlValue in topicDetail.Value.ListValues)
                            {
                                int id = 0;
                                int detailsId = 0;
                                int.TryParse(ddlValue.Id, out id);
                                int.TryParse(ddlValue.TicketDetailsId, out detailsId);
                                ticketDetail = new TicketDetailsData()
                                {
                                    TicketDetailsId = detailsId,
                                    TicketTopicID = topicId,
                                    FieldTypeID = id,
                                    Value = ddlValue.Value,
                                    CreatedBy = editTicket.UpdatedBy,
                                    UpdatedBy = editTicket.UpdatedBy
                                };
                                var newListValue = ddlValue.Value != null ? ddlValue.Value.Trim() : string.Empty;
                                if (orgListValues.Count > 0)
                                {
                                    var orgValue = orgListValues.FirstOrDefault(x => x.Id == ddlValue.Id).Value;
                                    if (orgValue.ToLower().CompareTo(newListValue.ToLower()) != 0)
                                    {
                                        var fieldName = topicDetail.Value.Options.FirstOrDefault(x => x.Id == ddlValue.Id).Name;
                                        fieldName = $"{fieldName} {itemName}";
                                        auditData.Add(AuditHelper.AuditLogWithListItem(editTicket, topicDetail, orgValue, newListValue, 2, fieldName));
                                    }
                                }
                                ticketDetailsData.Add(ticketDetail);
                            }
                        }
                        else if (topicDetail.Value.ControlType == "Drop Down Json")
                        {
                            // The new Options list is saved as JSON, just as SaveTicket does. The
                            // audit compares only the first selected option, old against new, and
                            // logs when both exist and their ids differ.
                            var orgOptions = oldticketInformation.Topics[editTicket.TopicKeyName][topicDetail.Key].Options;
                            ticketDetail = new TicketDetailsData()
                            {
                                TicketDetailsId = topicDetail.Value.TicketDetailsId,
                                TicketTopicID = topicId,
                                FieldTypeID = topicDetail.Value.TicketFieldTypeID,
                                Value = JsonConvert.SerializeObject(topicDetail.Value.Options),
                                CreatedBy = editTicket.UpdatedBy,
                                UpdatedBy = editTicket.UpdatedBy
                            };
                            ticketDetailsData.Add(ticketDetail);
                            string orgValue = string.Empty;
                            string newListValue = string.Empty;
                            if (orgOptions.Equals(topicDetail.Value.ListValues))
                            { }
                            else
                            {
                                var topicOption = topicDetail.Value.Options;
                                var newOption = topicOption.FirstOrDefault(x => x.Selected == true);
                                var oldOption = orgOptions.FirstOrDefault(x => x.Selected == true);
                                if (newOption != null && oldOption != null)
                                {
                                    if (newOption.Id != oldOption.Id)
                                    {
                                        newListValue = newOption.Name;
                                        orgValue = oldOption.Name;
                                    }
                                }
                                if (!string.IsNullOrWhiteSpace(orgValue) && !string.IsNullOrWhiteSpace(newListValue))
                                    auditData.Add(AuditHelper.AuditLog(editTicket, topicDetail, orgValue, newListValue, 2));
                            }
                        }
                        else
                        {
                            ticketDetail = new TicketDetailsData()
                            {
                                TicketDetailsId = topicDetail.Value.TicketDetailsId,
                                TicketTopicID = topicId,
                                FieldTypeID = topicDetail.Value.TicketFieldTypeID,
                                Value = topicDetail.Value.Value,
                                CreatedBy = editTicket.UpdatedBy,
                                UpdatedBy = editTicket.UpdatedBy
                            };
                            // Any other control is compared trimmed and case-insensitively, but
                            // the untrimmed value is what gets saved.
                            var text = topicDetail.Value.Value != null ? topicDetail.Value.Value.Trim() : string.Empty;
                            if (oldValue.ToLower().CompareTo(text.ToLower()) != 0)
                            {
                                auditData.Add(AuditHelper.AuditLog(editTicket, topicDetail, oldValue, text, 2));
                            }
                            ticketDetailsData.Add(ticketDetail);
                        }
                    }
                }

                // Contact changes are logged with full names. The related-ticket history for the
                // same change is written after the update succeeds.
                int oldCustomerId = oldticketInformation.CustomerContact.CustomerContactID;
                int newCustomerId = editTicket.CustomerContact.CustomerContactID;
                if (oldCustomerId != newCustomerId)
                {
                    auditData.Add(AuditHelper.AuditLog(editTicket, "Contact Information", string.Format("{0} {1}", oldticketInformation.CustomerContact.ContactFirstName, oldticketInformation.CustomerContact.ContactLastName), string.Format("{0} {1}", editTicket.CustomerContact.ContactFirstName, editTicket.CustomerContact.ContactLastName), 2));
                }

                bool oldverify = oldticketInformation.isVerifiedContact;
                bool newverify = editTicket.isVerifiedContact;
                if (oldverify != newverify)
                {
                    auditData.Add(AuditHelper.AuditLog(editTicket, "contact verify", oldverify.ToString(), newverify.ToString(), 2));
                }

                int oldContactMode = oldticketInformation.ContactModeId;
                int newContactMode = editTicket.ContactModeId;
                // Logged by mode name, and only when both the old and the new mode ids exist in
                // GetContacts.
                if (oldContactMode != newContactMode)
                {
                    var contacts = GetContacts();
                    var oldcontact = contacts.FirstOrDefault(x => x.ContactModeId == oldContactMode);
                    var newcontact = contacts.FirstOrDefault(x => x.ContactModeId == newContactMode);
                    if (oldcontact != null && newcontact != null)
                        auditData.Add(AuditHelper.AuditLog(editTicket, "Contact Mode", oldcontact.Name, newcontact.Name, 2));
                }
                var oldFollowing = oldticketInformation.Following;
                var newFollowing = editTicket.Following;
                if (oldFollowing != newFollowing)
                {
                    // Applies the follow change now and logs it. The same UpdateFollowing call
                    // runs again after the procedure. Because UpdateFollowing checks for a row
                    // before deleting or adding one, the repeat leaves the same rows.
                    UpdateFollowing(editTicket.TicketNumber, newFollowing, editTicket.UpdatedBy, escalate);
                    auditData.Add(AuditHelper.AuditLog(editTicket, "Following", oldFollowing == true ? "Follow" : "Unfollow", newFollowing == true ? "Follow" : "Unfollow", 2));
                }



                // Edits that produce no audit entry are not written, and the method still returns
                // true for them. An example is list values entered while the stored list is empty.
                if (auditData.Count > 0)
                {
                    var tickets = new UspUpdateTicket()
                    {
                        TicketContactId = editTicket.CustomerContact.CustomerContactID,
                        TicketContactModeID = editTicket.ContactModeId,
                        TicketTypeID = editTicket.TicketTypeId,
                        CreatedBy = editTicket.UpdatedBy,
                        TicketNumber = editTicket.TicketNumber,
                        TicketPriorityID = ticketPriorityId,
                        TicketStatusID = ticketStatusId,
                        Notes = notes,
                        Resolution = resolution,
                        EscalateTo = escalate,
                        TicketDetailsData = ticketDetailsData,
                        ActivitiesData = auditData,
                        ActivityBy = editTicket.UpdatedBy,
                        ActivityReferenceID = editTicket.TicketId,
                        Following = editTicket.Following,
                        DueDate = dueDate,
                        UpdatedDate = DateTime.Parse(editTicket.UpdatedDate),
                        SurveyLink = surveyLink,
                        IsVerifiedContact = editTicket.isVerifiedContact
                    };

                    try
                    {
                        using (var _jalredexDb = new Ralteto_DatabaseEntities())
                        {
                            using (DbContext _jalredexDataContext = new DbContext(_jalredexDb.Database.Connection.ConnectionString))
                            {
                                _jalredexDataContext.Database.ExecuteStoredProcedure(tickets);
                                returnValue = true;
                            }
                        }
                        // Adds a contact-change activity to each related ticket when the contact
                        // changed. Its return value does not affect this method's result.
                        var updated = updateRelatedTicketContactHistory(editTicket, oldticketInformation);
                        // Runs when a new assignee is set and the assignee changed or none existed
                        // before. UpdateFollowing removes the new assignee's follow row and makes
                        // the previous assignee a follower. The new assignee is then emailed,
                        // followed by each follower in turn. With no previous assignee, a follow
                        // row with an empty name is added, which GetTicketFollowingUsers skips.
                        if (!string.IsNullOrWhiteSpace(escalate))
                        {
                            if (escalate != oldEscalateTo || string.IsNullOrWhiteSpace(oldEscalateTo))
                            {
                                UpdateFollowing(editTicket.TicketNumber, true, oldEscalateTo, escalate);
                                var emailTo = GetUserEmailbyUsername(escalate);
                                SendEmailOnEscalation(editTicket.TicketNumber, escalate, emailTo, notes, editTicket.UpdatedBy, hostUrl);

                                var followingEmailTo = GetTicketFollowingUsers(editTicket.TicketNumber);
                                if (followingEmailTo.Count > 0)
                                {
                                    foreach (string email in followingEmailTo)
                                    {
                                        SendEmailOnEscalation(editTicket.TicketNumber, escalate, email, notes, editTicket.UpdatedBy, hostUrl);
                                    }
                                }
                            }
                        }

                        // Same ticket type and topic ids as the insert path. Here the draft is
                        // built from the submitted detail rows and the topic name.
                        if (editTicket.TicketTypeId == 5 && (editTicket.TopicId == 25 || editTicket.TopicId == 26))
                        {
                            AddToKBWithoutCategory(resolution, ticketDetailsData, editTicket.TopicName);
                        }

                        if (!(oldFollowing == newFollowing))
                        {
                            UpdateFollowing(editTicket.TicketNumber, newFollowing, editTicket.UpdatedBy, escalate);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logs the failure under a fixed user id and rethrows. The outer catch
                        // then logs the same exception a second time and returns false, so callers
                        // never see the exception.
                        using (var _jalredexDb = new Ralteto_DatabaseEntities())
                        {
                            _jalredexDb.ErrorLogs.Add(new ErrorLog
                            {
                                ErrorDTM = DateTime.UtcNow,
                                UserId = "TTSadmin",
                                ExceptionType = ex.ToString(),
                                ExceptionMsg = ex.Message,
                                StackTrace = ex.StackTrace,
                                AppURL = "",
                                OccurredOn = DateTime.UtcNow
                            });
                            _jalredexDb.SaveChanges();
                        }
                        returnValue = false;
                        throw;
                    }

                }
                else
                {
                    returnValue = true;
                }

                //send email to customer for survey
                if (surveyRes == null)
                    surveyRes = _surveyRepo.GetSurvey(editTicket.TicketNumber);

                if (surveyRes != null)
                {
                    if (surveyRes.isOpen)
                    {
                        // Sent on an unawaited task whenever the survey is open, whether or not
                        // anything else changed in this edit.
                        var task = Task.Factory.StartNew(() =>
                        {
                            SendSurveyEmail(editTicket.TicketNumber);
                        });

                    }

                }
            }
            catch (Exception ex)
            {
                using (var _jalredexDb = new Ralteto_DatabaseEntities())
                {
                    _jalredexDb.ErrorLogs.Add(new ErrorLog
                    {
                        ErrorDTM = DateTime.UtcNow,
                        UserId = "TTSadmin",
                        ExceptionType = ex.ToString(),
                        ExceptionMsg = ex.Message,
                        StackTrace = ex.StackTrace,
                        AppURL = "",
                        OccurredOn = DateTime.UtcNow
                    });
                    _jalredexDb.SaveChanges();
                }
                returnValue = false;
            }
            return returnValue;
        }


        /// <summary>
        /// For each related ticket, the method loads that ticket's details to get its id and adds a
        /// contact-change activity of type 7 with the old and new full names. It returns the result
        /// of the last insert, or false when there are no related tickets or the contact did not
        /// change.
        /// </summary>
        public bool updateRelatedTicketContactHistory(TicketDetailsDto editTicket, TicketDetailsDto oldTicketInfo)
        {
            bool updated = false;
            if (editTicket.RelatedTickets != null && editTicket.CustomerContact.CustomerContactID != oldTicketInfo.CustomerContact.CustomerContactID)
            {
                if (editTicket.RelatedTickets.Count > 0)
                {
                    foreach (var ticket in editTicket.RelatedTickets)
                    {
                        TicketDetailsDto oldInfo = GetTicketDetails(ticket, editTicket.UpdatedBy);
                        updated = InsertActivity(new ActivityDto()
                        {
                            ActivityReferenceID = oldInfo.TicketId,
                            ActivityBy = editTicket.UpdatedBy,
                            OldValue = oldTicketInfo.CustomerContact.ContactFirstName + " " + oldTicketInfo.CustomerContact.ContactLastName,
                            NewValue = editTicket.CustomerContact.ContactFirstName + " " + editTicket.CustomerContact.ContactLastName,
                            ActivityTypeID = 7,
                            ActivityField = "Contact Information"
                        });
                    }

                }
            }

            return updated;
        }

        /// <summary>
        /// Dates are formatted as short date strings, and a null UpdatedDate becomes empty. The
        /// list is built in memory after the procedure rows are materialized.
        /// </summary>
        public IEnumerable<CommentDto> GetTicketComments(string ticketNumber)
        {
            var comments = new List<CommentDto>();
            using (var _jalredexDb = new Ralteto_DatabaseEntities())
            {
                var data = _jalredexDb.uspGetCommentsTest(ticketNumber).ToList();
                if (data != null)
                {
                    comments = data.Select(x => new CommentDto
                    {
                        TicketCommentsID = x.TicketCommentsID,
                        Comments = x.Comments,
                        TicketID = x.TicketID,
                        CreatedDate = x.CreatedDate.ToShortDateString(),
                        CreatedBy = x.CreatedBy,
                        UpdatedBy = x.UpdatedBy,
                        UpdatedDate = x.UpdatedDate == null ? string.Empty : x.UpdatedDate.Value.ToShortDateString(),
                        TicketNumber = x.TicketNumber
                    }).ToList();
                }
            }

            return comments;
        }

        /// <summary>
        /// Returns the entity after its context has been disposed, so navigation properties cannot
        /// lazy-load from it.
        /// </summary>
        private TicketComment GetTicketCommentsById(int ticketCommentsID)
        {
            using (var _jalredexDb = new Ralteto_DatabaseEntities())
            {
                return _jalredexDb.TicketComments.Where(x => x.TicketCommentsID == ticketCommentsID)
                    .FirstOrDefault();

            }
        }

        /// <summary>
        /// Fills the email template for an activity. It needs a live HttpContext, because both
        /// templates are located with Server.MapPath. Attachments is a comma-separated path list.
        /// For example, "12/a.pdf,12/b.png" gives two fragments linking hostUrl +
        /// "Uploads/Docs/12/a.pdf" and so on, labelled a.pdf and b.png.
        /// </summary>
        public string EmailTemplateFormat(uspGetActivities_Result x, string hostUrl)
        {
            // Read the Template

            var mailContent = File.ReadAllText(HttpContext.Current.Server.MapPath("~/Html/EmailBody.html"));
            string attachments = "";
            var attachmentContent = File.ReadAllText(HttpContext.Current.Server.MapPath("~/Html/EmailAttachment.html"));
            string[] attachmentList = x.Attachments.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < attachmentList.Length; i++)
            {
                var attachmentUrl = hostUrl + "Uploads/Docs/" + attachmentList[i];
                // Each fragment starts from the unmodified attachment template, and its URL is
                // attribute-encoded. The file-name replace then fills the only placeholder left in
                // the text built so far.
                attachments = attachments + attachmentContent.Replace("${emailDetails.attachment}", HttpUtility.HtmlAttributeEncode(attachmentUrl));
                attachments = attachments.Replace("${emailDetails.attachmentFileName}", HttpUtility.HtmlEncode(Path.GetFileName(attachmentList[i])));
            }
            attachmentContent = attachments;
            mailContent = mailContent.Replace("${emailDetails.Subject}", HttpUtility.HtmlEncode(x.Subject));
            mailContent = mailContent.Replace("${emailDetails.TicketID}", HttpUtility.HtmlEncode(x.TicketNumber));
            mailContent = mailContent.Replace("${emailDetails.ToAddress}", HttpUtility.HtmlEncode(x.ToAddress));
            mailContent = mailContent.Replace("${emailDetails.FromAddress}", HttpUtility.HtmlEncode(x.ActivityBy));
            mailContent = mailContent.Replace("${emailDetails.CreatedOn}", x.ActivityDate.ToString());
            // The body is inserted as-is, so its markup is rendered, while the other fields are
            // HTML-encoded.
            mailContent = mailContent.Replace("${emailDetails.Body}", x.Body);
            mailContent = mailContent.Replace("${emailDetails.Attachments}", attachmentContent);
            return mailContent;
        }
        /// <summary>
        /// For the "Due Date" and "Original Ship Date" fields, case-insensitive, the result is
        /// "&lt;old&gt;,&lt;new&gt;," followed by the raw template, with no placeholders replaced.
        /// For example, old "a" and new "b" give "a,b,&lt;template&gt;". All other fields get the
        /// encoded old and new values substituted into the template.
        /// </summary>
        public string HistoryEditFormat(uspGetActivities_Result x)
        {
            var mailContent = File.ReadAllText(HttpContext.Current.Server.MapPath("~/Html/HistoryOldNew.html"));
            if (x.ActivityField.ToLower() == "Due Date".ToLower() || x.ActivityField.ToLower() == "Original Ship Date".ToLower())
            {
                x.OldValue = string.IsNullOrEmpty(x.OldValue) ? "" : HttpUtility.HtmlEncode(x.OldValue);
                x.NewValue = string.IsNullOrEmpty(x.NewValue) ? "" : HttpUtility.HtmlEncode(x.NewValue);
                mailContent = x.OldValue + "," + x.NewValue + "," + mailContent;
            }
            else
            {
                mailContent = mailContent.Replace("${history.OldValue}", HttpUtility.HtmlEncode(x.OldValue));
                mailContent = mailContent.Replace("${history.NewValue}", HttpUtility.HtmlEncode(x.NewValue));
            }
            return mailContent;
        }
        /// <summary>
        /// Plain activity rows for one ticket, together with the names of everyone following it.
        /// </summary>
        public ActivityFollowingDto GetTicketActivities(string ticketNumber)
        {
            List<ActivityDto> ticketHistory;
            using (var _jalredexDb = new Ralteto_DatabaseEntities())
            {
                var data = _jalredexDb.uspGetActivities(ticketNumber);
                ticketHistory = data.Select(x => new ActivityDto()
                {
                    ActivityDate = x.ActivityDate,
                    OldValue = x.OldValue,
                    NewValue = x.NewValue,
                    ActivityBy = x.ActivityBy,
                    ActivityField = x.ActivityField
                }).ToList();
            }
            var ret = new ActivityFollowingDto()
            {
                Activities = ticketHistory,
                Followings = GetTicketFollowings(ticketNumber)
            };
            return ret;
        }

        /// <summary>
        /// The procedure result is enumerated in memory, so the formatting methods can run inside
        /// the projection. "Alert" and "Email" rows use the email template and every other row uses
        /// the history template. Each row reads its template from disk again.
        /// </summary>
        public List<ActivityHistory> GetTicketActivityList(string ticketNumber, string hostUrl)
        {
            List<ActivityHistory> ticketHistory;
            using (var _jalredexDb = new Ralteto_DatabaseEntities())
            {
                var data = _jalredexDb.uspGetActivities(ticketNumber);
                ticketHistory = data.Select(x => new ActivityHistory()
                {
                    ActivityDate = x.ActivityDate,
                    ActivityBy = x.ActivityBy,
                    ActivityContent = (x.ActivityField == "Alert" || x.ActivityField == "Email") ? EmailTemplateFormat(x, hostUrl) : HistoryEditFormat(x),
                    ActivityField = x.ActivityField,
                    TicketNumber = ticketNumber
                }).ToList();
            }



            return ticketHistory;
        }


        /// <summary>
        /// Adds the comment and updates the ticket's UpdatedDate in one SaveChanges, which also
        /// fills in the new identity value. The assignee is emailed if the ticket has one;
        /// otherwise the creator is. Either one is skipped when they wrote the comment. Followers
        /// are then emailed in sequence, an activity of type 9 is logged, and the new comment id is
        /// returned.
        /// </summary>
        public int SaveComments(CommentDto comment)
        {
            string emailTo = string.Empty;
            int id = Int32.MinValue;
            TicketComment commentTemp = new TicketComment()
            {
                Comments = comment.Comments,
                TicketID = comment.TicketID,
                CreatedDate = DateTime.UtcNow,
                CreatedBy = comment.CreatedBy,
                IsActive = true
            };
            using (var _jalredexDb = new Ralteto_DatabaseEntities())
            {
                _jalredexDb.TicketComments.Add(commentTemp);
                var ticket = _jalredexDb.Tickets.Where(t => t.TicketID == comment.TicketID).FirstOrDefault();
                if (ticket != null)
                    ticket.UpdatedDate = DateTime.UtcNow;
                _jalredexDb.SaveChanges();
                // Read after SaveChanges, because that is when Entity Framework copies the
                // generated key back onto the entity.
                id = commentTemp.TicketCommentsID;

                // send email
                if (!string.IsNullOrEmpty(ticket.EscalateTo))
                {
                    if (ticket.EscalateTo != commentTemp.CreatedBy)
                    {
                        emailTo = GetUserEmailbyUsername(ticket.EscalateTo);
                        if (!string.IsNullOrEmpty(emailTo))
                        {
                            var task = Task.Factory.StartNew(() =>
                            {
                                SendEmailonTicketComment(ticket.TicketNumber, emailTo, ticket.EscalateTo, commentTemp.CreatedBy, ticket.Notes, commentTemp.Comments);

                            });
                        }
                    }
                }
                else
                {

                    if (ticket.CreatedBy != commentTemp.CreatedBy)
                    {
                        emailTo = GetUserEmailbyUsername(ticket.CreatedBy);
                        if (!string.IsNullOrEmpty(emailTo))
                        {
                            var task = Task.Factory.StartNew(() =>
                            {
                                SendEmailonTicketComment(ticket.TicketNumber, emailTo, ticket.CreatedBy, commentTemp.CreatedBy, ticket.Notes, commentTemp.Comments);

                            });
                        }
                    }
                    else if (!string.IsNullOrEmpty(emailTo))
                    {
                        var task = Task.Factory.StartNew(() =>
                        {
                            SendEmailonTicketComment(ticket.TicketNumber, emailTo, ticket.CreatedBy, commentTemp.CreatedBy, ticket.Notes, commentTemp.Comments);

                        });
                    }

                }

                // Runs synchronously, after the direct recipient's task has been started. A
                // follower who wrote the comment is still emailed.
                var followingEmailTo = GetTicketFollowingUsers(ticket.TicketNumber);
                if (followingEmailTo.Count > 0)
                {
                    foreach (string email in followingEmailTo)
                    {
                        SendEmailonTicketComment(ticket.TicketNumber, email, email, commentTemp.CreatedBy, ticket.Notes, commentTemp.Comments);
                    }
                }



                //Insert activity
                InsertActivity(new ActivityDto()
                {
                    ActivityReferenceID = comment.TicketID.Value,
                    ActivityBy = comment.CreatedBy,
                    OldValue = string.Empty,
                    NewValue = comment.Comments,
                    ActivityTypeID = 9,
                    ActivityField = "Comment"
                });


                return id;
            }
        }

        /// <summary>
        /// Resolves each non-empty follower name through GetUserEmailbyUsername. That method falls
        /// back to the alternateEmail setting, so several followers without an address all produce
        /// that same fallback address.
        /// </summary>
        public List<string> GetTicketFollowingUsers(string ticketNumber)
        {
            string emailTo = string.Empty;
            List<string> emailList = new List<string>();
            var followings = GetTicketFollowings(ticketNumber);
            if (followings.Count > 0)
            {
                for (int i = 0; i < followings.Count; i++)
                {
                    if (followings[i] != "")
                    {
                        emailTo = GetUserEmailbyUsername(followings[i]);
                        emailList.Add(emailTo);
                    }
                    emailTo = string.Empty;
                }
            }

            return emailList;
        }
        /// <summary>
        /// The old comment is read before the update procedure runs, so the direct recipient's
        /// email can show the previous text. Recipient rules match SaveComments. Followers are
        /// emailed without the old text.
        /// </summary>
        public bool UpdateComments(CommentDto comment)
        {
            bool updated = false;
            string emailTo = string.Empty;

            using (var _jalredexDb = new Ralteto_DatabaseEntities())
            {
                var oldComment = _jalredexDb.TicketComments.Where(x => x.TicketCommentsID == comment.TicketCommentsID).FirstOrDefault();
                _jalredexDb.uspUpdateTicketComment(comment.TicketCommentsID, comment.Comments, comment.UpdatedBy);
                var ticket = _jalredexDb.Tickets.Where(t => t.TicketID == comment.TicketID).FirstOrDefault();
                if (ticket != null)
                    ticket.UpdatedDate = DateTime.UtcNow;
                _jalredexDb.SaveChanges();
                updated = true;

                if (!string.IsNullOrEmpty(ticket.EscalateTo))
                {
                    if (ticket.EscalateTo != comment.UpdatedBy)
                    {
                        emailTo = GetUserEmailbyUsername(ticket.EscalateTo);
                        if (!string.IsNullOrEmpty(emailTo))
                        {
                            var task = Task.Factory.StartNew(() =>
                            {
                                SendEmailonTicketComment(ticket.TicketNumber, emailTo, ticket.EscalateTo, comment.UpdatedBy, ticket.Notes, comment.Comments, oldComment.Comments);

                            });
                        }
                    }

                }
                else
                {
                    if (ticket.CreatedBy != comment.UpdatedBy)
                    {
                        emailTo = GetUserEmailbyUsername(ticket.CreatedBy);
                        if (!string.IsNullOrEmpty(emailTo))
                        {
                            var task = Task.Factory.StartNew(() =>
                            {
                                SendEmailonTicketComment(ticket.TicketNumber, emailTo, ticket.CreatedBy, comment.UpdatedBy, ticket.Notes, comment.Comments, oldComment.Comments);

                            });
                        }
                    }
                }
                var followingEmailTo = GetTicketFollowingUsers(ticket.TicketNumber);
                if (followingEmailTo.Count > 0)
                {
                    foreach (string email in followingEmailTo)
                    {
                        SendEmailonTicketComment(ticket.TicketNumber, email, email, comment.UpdatedBy, ticket.Notes, comment.Comments);
                    }
                }
            }
            return updated;
        }
        /// <summary>
        /// Returns true once the procedure call returns. An exception from the procedure propagates
        /// to the caller.
        /// </summary>
        public bool InsertActivity(ActivityDto activity)
        {
            bool inserted = false;
            using (Ralteto_DatabaseEntities _jalredexDb = new Ralteto_DatabaseEntities())
            {
                _jalredexDb.ispInsertActivityLog(activity.ActivityReferenceID, activity.ActivityTypeID, activity.OldValue, activity.NewValue, activity.ActivityBy, activity.ActivityField);
                inserted = true;
            }
            return inserted;
        }
        /// <summary>
        /// The comment row is read before the delete procedure runs, so its ticket and text are
        /// still available for the notifications. The recipient rules match SaveComments.
        /// </summary>
        public bool DeleteComment(int commentId, string deletedBy)
        {
            bool deleted = false;
            string emailTo = string.Empty;
            using (var _jalredexDb = new Ralteto_DatabaseEntities())
            {
                var comment = _jalredexDb.TicketComments.Where(x => x.TicketCommentsID == commentId).FirstOrDefault();
                _jalredexDb.uspDeleteTicketComment(commentId, deletedBy);
                _jalredexDb.SaveChanges();
                var ticket = _jalredexDb.Tickets.Where(t => t.TicketID == comment.TicketID).FirstOrDefault();

                if (!string.IsNullOrEmpty(ticket.EscalateTo))
                {
                    if (ticket.EscalateTo != deletedBy)
                    {
                        emailTo = GetUserEmailbyUsername(ticket.EscalateTo);
                        if (!string.IsNullOrEmpty(emailTo))
                        {
                            var task = Task.Factory.StartNew(() =>
                            {
                                SendEmailonTicketCommentDelete(ticket.TicketNumber, emailTo, ticket.EscalateTo, deletedBy, ticket.Notes, comment.Comments);
                            });
                        }
                    }
                }
                else
                {
                    if (ticket.CreatedBy != deletedBy)
                    {
                        emailTo = GetUserEmailbyUsername(ticket.CreatedBy);
                        if (!string.IsNullOrEmpty(emailTo))
                        {
                            var task = Task.Factory.StartNew(() =>
                            {
                                SendEmailonTicketCommentDelete(ticket.TicketNumber, emailTo, ticket.CreatedBy, deletedBy, ticket.Notes, comment.Comments);
                            });
                        }
                    }

                }
                var followingEmailTo = GetTicketFollowingUsers(ticket.TicketNumber);
                if (followingEmailTo.Count > 0)
                {
                    foreach (string email in followingEmailTo)
                    {
                        SendEmailonTicketCommentDelete(ticket.TicketNumber, email, email, deletedBy, ticket.Notes, comment.Comments);
                    }
                }


                deleted = true;
            }
            return deleted;
        }

        /// <summary>
        /// Returns FollowedBy names for the ticket, including empty ones, with no IsActive filter.
        /// </summary>
        public List<string> GetTicketFollowings(string ticketNumber)
        {
            List<string> following;
            using (var _jalredexDb = new Ralteto_DatabaseEntities())
            {
                following = _jalredexDb.Followings.Where(x => x.TicketNumber == ticketNumber).Select(x => x.FollowedBy).ToList();
            }
            return following;
        }

        /// <summary>
        /// True when any follow row exists for this user and ticket.
        /// </summary>
        public bool IsTicketFollowed(string ticketNumber, string followedBy)
        {
            bool result = false;
            using (var _jalredexDb = new Ralteto_DatabaseEntities())
            {
                var following = _jalredexDb.Followings.FirstOrDefault(x => x.FollowedBy == followedBy && x.TicketNumber == ticketNumber);
                if (following != null)
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// With followingstate false, the method removes username's follow row. With true, it
        /// removes owner's row and then adds one for username if none exists. For example, (T,
        /// true, "user1", "user2") drops user2's row and ensures user1 follows T. Because of these
        /// lookups, repeating a call leaves the same rows.
        /// </summary>
        public void UpdateFollowing(string ticketNumber, bool followingstate, string username, string owner)
        {
            using (var _jalredexDb = new Ralteto_DatabaseEntities())
            {
                if (!followingstate)
                {
                    Following followOFF = _jalredexDb.Followings.Where(x => x.FollowedBy == username && x.TicketNumber == ticketNumber).FirstOrDefault();
                    if (followOFF != null)
                    {
                        _jalredexDb.Entry(followOFF).State = EntityState.Deleted;
                        _jalredexDb.SaveChanges();
                    }

                }
                if (followingstate)
                {
                    Following followOFFOwner = _jalredexDb.Followings.Where(x => x.FollowedBy == owner && x.TicketNumber == ticketNumber).FirstOrDefault();
                    if (followOFFOwner != null)
                    {
                        _jalredexDb.Entry(followOFFOwner).State = EntityState.Deleted;
                        _jalredexDb.SaveChanges();
                    }
                    _jalredexDb.SaveChanges();

                    Following followFlag = _jalredexDb.Followings.Where(x => x.FollowedBy == username && x.TicketNumber == ticketNumber).FirstOrDefault();
                    if (followFlag == null)
                    {
                        Following followON = new Following();
                        followON.TicketNumber = ticketNumber;
                        followON.FollowedBy = username;
                        followON.IsActive = true;
                        _jalredexDb.Followings.Add(followON);
                        _jalredexDb.SaveChanges();
                    }
                }
            }
        }

        /// <summary>
        /// A soft delete: only IsActive is marked modified, so no other column is written. The
        /// ticket number must exist, because the result is used without a null check.
        /// </summary>
        public bool DeleteTicket(string ticketNum)
        {
            bool deleted = false;
            using (var _jalredexDb = new Ralteto_DatabaseEntities())
            {
                var ticketToDelete = _jalredexDb.Tickets.FirstOrDefault(t => t.TicketNumber == ticketNum);
                ticketToDelete.IsActive = false;
                _jalredexDb.Tickets.Attach(ticketToDelete);
                var entry = _jalredexDb.Entry(ticketToDelete);
                entry.Property(e => e.IsActive).IsModified = true;
                _jalredexDb.SaveChanges();
                deleted = true;
            }
            return deleted;
        }

        /// <summary>
        /// Arguments go to the procedure in the order user, days, statusIds, localDateTime, which
        /// is not the order of this method's parameters.
        /// </summary>
        public List<GetTicketTypeTrends_Result> GetTicketTypeTrends(string user, string statusIds, int days, DateTime localDateTime)
        {
            using (var _jalredexDb = new Ralteto_DatabaseEntities())
            {
                List<GetTicketTypeTrends_Result> result = _jalredexDb.GetTicketTypeTrends(user, days, statusIds, localDateTime).ToList();
                return result;
            }

        }

        /// <summary>
        /// Passes the user string straight to the procedure and materializes the rows before the
        /// context closes.
        /// </summary>
        public List<GetOpenTicketStatus_Result> OpenTicketStatus(string users)
        {
            using (var _jalredexDb = new Ralteto_DatabaseEntities())
            {
                List<GetOpenTicketStatus_Result> result = _jalredexDb.GetOpenTicketStatus(users).ToList();
                return result;
            }


        }

        /// <summary>
        /// Same pass-through pattern as OpenTicketStatus.
        /// </summary>
        public List<GetOpenTicketsByUser_Result> OpenTicketCountByUser(string users)
        {
            using (var _jalredexDb = new Ralteto_DatabaseEntities())
            {
                List<GetOpenTicketsByUser_Result> result = _jalredexDb.GetOpenTicketsByUser(users).ToList();
                return result;
            }

        }
        /// <summary>
        /// Loads every user and matches the name case-insensitively using ToLower. The
        /// alternateEmail app setting is read on every call and must exist. It is returned whenever
        /// the user is not found or has no email.
        /// </summary>
        public string GetUserEmailbyUsername(string userName)
        {
            string emailTo = string.Empty;
            User user = new User();
            var userInfo = user.GetAllUsers().Where(c => c.UserName.ToLower() == userName.ToLower()).FirstOrDefault();
            emailTo = ConfigurationManager.AppSettings["alternateEmail"].ToString();
            if (userInfo != null && userInfo.Email != null && userInfo.Email != "")
            {
                emailTo = userInfo.Email;
            }
            return emailTo;
        }

        /// <summary>
        /// Returns the column rows the procedure reports for the user, materialized before the
        /// context closes.
        /// </summary>
        public List<uspGetUserEnabledColumns_Result> GetUserEnabledTicketListColumnList(string userName)
        {
            using (var _jalredexDb = new Ralteto_DatabaseEntities())
            {
                List<uspGetUserEnabledColumns_Result> result = _jalredexDb.uspGetUserEnabledColumns(userName).ToList();
                return result;
            }
        }

        /// <summary>
        /// The columns are joined into one comma-separated string. An empty list sends "".
        /// </summary>
        public void UpdateUserEnabledTicketListColumnList(string userName, List<string> enabledCols)
        {
            using (var _jalredexDb = new Ralteto_DatabaseEntities())
            {
                string colNames = string.Join(",", enabledCols);
                var result = _jalredexDb.uspUpdateUserEnabledColumns(userName, colNames);

            }
        }
    }
}
