/*
 * Entity Framework 6 context for the ticketing database. DbSet properties map the tables. Each of
 * the other methods wraps one procedure in the TTS schema: it passes the quoted schema and
 * procedure name, plus its own arguments in the order listed, to Database.Query for a list of
 * typed rows or to Database.Execute for an int. The arguments are passed by position, with no
 * parameter names.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;

namespace Jalredex.TicketingSystem.EntityModel
{
    /// <summary>
    /// The ticketing database: its tables and the functions behind its function imports.
    /// </summary>
    public class Ralteto_DatabaseEntities : DbContext
    {
        /// <summary>
        /// A static constructor runs once per AppDomain before first use. A null initializer tells
        /// EF never to create, check or migrate the database, so the schema must already exist.
        /// </summary>
        static Ralteto_DatabaseEntities()
        {
            Database.SetInitializer<Ralteto_DatabaseEntities>(null);
        }

        /// <summary>
        /// The name= form makes EF read the connection string named Ralteto_DatabaseEntities from
        /// configuration. If that entry is absent, EF fails instead of treating the text as a
        /// database name.
        /// </summary>
        public Ralteto_DatabaseEntities() : base("name=Ralteto_DatabaseEntities")
        {
        }

        public DbSet<CallLog> CallLogs { get; set; }
        public DbSet<UserExtension> UserExtensions { get; set; }
        public DbSet<Country> Countries { get; set; }
        public DbSet<State> States { get; set; }
        public DbSet<CustomerContactSyncLog> CustomerContactSyncLogs { get; set; }
        public DbSet<ErrorLog> ErrorLogs { get; set; }
        public DbSet<ModelWarranty> ModelWarranties { get; set; }
        public DbSet<EmailHistory> EmailHistories { get; set; }
        public DbSet<CustomerContact> CustomerContacts { get; set; }
        public DbSet<ContactMode> ContactModes { get; set; }
        public DbSet<TicketType> TicketTypes { get; set; }
        public DbSet<TicketTopic> TicketTopics { get; set; }
        public DbSet<TicketStatus> TicketStatus { get; set; }
        public DbSet<QCIssue> QCIssues { get; set; }
        public DbSet<TicketPriority> TicketPriorities { get; set; }
        public DbSet<TicketFieldType> TicketFieldTypes { get; set; }
        public DbSet<TicketAttachment> TicketAttachments { get; set; }
        public DbSet<TicketComment> TicketComments { get; set; }
        public DbSet<Ticket> Tickets { get; set; }
        public DbSet<Following> Followings { get; set; }
        public DbSet<Survey> Surveys { get; set; }
        public DbSet<SurveyAnswer> SurveyAnswers { get; set; }
        public DbSet<SurveyQuestion> SurveyQuestions { get; set; }

        /// <summary>
        /// Without the pluralizing convention, tables take the class names unchanged, so Ticket
        /// maps to table Ticket and not Tickets.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
        }

        public List<uspGetContacts_Result> uspGetContacts(string callerId)
        {
            return Database.Query<uspGetContacts_Result>("\"TTS\".\"uspGetContacts\"", callerId);
        }

        public List<uspGetTickets_Result> uspGetTickets()
        {
            return Database.Query<uspGetTickets_Result>("\"TTS\".\"uspGetTickets\"");
        }

        public List<uspGetTicketInfo_Result> uspGetTicketInfo(string ticketNumber)
        {
            return Database.Query<uspGetTicketInfo_Result>("\"TTS\".\"uspGetTicketInfo\"", ticketNumber);
        }

        public List<uspGetCommentsTest_Result> uspGetCommentsTest(string ticketNumber)
        {
            return Database.Query<uspGetCommentsTest_Result>("\"TTS\".\"uspGetCommentsTest\"", ticketNumber);
        }

        public List<uspGetActivities_Result> uspGetActivities(string ticketNumber)
        {
            return Database.Query<uspGetActivities_Result>("\"TTS\".\"uspGetActivities\"", ticketNumber);
        }

        /// <summary>
        /// The update and delete wrappers return whatever int Database.Execute reports. Each names
        /// the comment by ticketCommentsId, and the acting user name travels with it.
        /// </summary>
        public int uspUpdateTicketComment(int ticketCommentsId, string comments, string updatedBy)
        {
            return Database.Execute("\"TTS\".\"uspUpdateTicketComment\"", ticketCommentsId, comments, updatedBy);
        }

        public int uspDeleteTicketComment(int ticketCommentsId, string deletedBy)
        {
            return Database.Execute("\"TTS\".\"uspDeleteTicketComment\"", ticketCommentsId, deletedBy);
        }

        /// <summary>
        /// Takes the same values as one ActivityDataTest row, plus the ActivityBy and
        /// ActivityReferenceID that uspInsertMultipleActivityLog takes, but logs a single change
        /// per call.
        /// </summary>
        public int ispInsertActivityLog(int activityReferenceId, int activityTypeId, string oldValue, string newValue, string activityBy, string activityField)
        {
            return Database.Execute("\"TTS\".\"ispInsertActivityLog\"", activityReferenceId, activityTypeId, oldValue, newValue, activityBy, activityField);
        }

        /// <summary>
        /// statusIds is one string, whatever number of statuses it names. localDateTime comes from
        /// the caller rather than from a clock read here.
        /// </summary>
        public List<GetTicketTypeTrends_Result> GetTicketTypeTrends(string user, int days, string statusIds, DateTime localDateTime)
        {
            return Database.Query<GetTicketTypeTrends_Result>("\"TTS\".\"GetTicketTypeTrends\"", user, days, statusIds, localDateTime);
        }

        public List<GetOpenTicketStatus_Result> GetOpenTicketStatus(string users)
        {
            return Database.Query<GetOpenTicketStatus_Result>("\"TTS\".\"GetOpenTicketStatus\"", users);
        }

        public List<GetOpenTicketsByUser_Result> GetOpenTicketsByUser(string users)
        {
            return Database.Query<GetOpenTicketsByUser_Result>("\"TTS\".\"GetOpenTicketsByUser\"", users);
        }

        public List<uspGetUserEnabledColumns_Result> uspGetUserEnabledColumns(string userName)
        {
            return Database.Query<uspGetUserEnabledColumns_Result>("\"TTS\".\"uspGetUserEnabledColumns\"", userName);
        }

        /// <summary>
        /// Pairs with uspGetUserEnabledColumns: that method reads per-column rows for userName, and
        /// this one writes enabledColumns back as a single string.
        /// </summary>
        public int uspUpdateUserEnabledColumns(string userName, string enabledColumns)
        {
            return Database.Execute("\"TTS\".\"uspUpdateUserEnabledColumns\"", userName, enabledColumns);
        }
    }
}
