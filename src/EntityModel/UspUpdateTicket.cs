/*
 * Parameter object for TTS.uspUpdateTicket through EntityFrameworkExtras, with one procedure
 * parameter per attributed property. Unlike UspInsertTicket, the ticket's own fields are scalar
 * parameters here, and the ticket is named by TicketNumber. Field values come as TicketDetailsData
 * rows. Audit rows of the kind AuditHelper builds come as ActivitiesData, with ActivityBy and
 * ActivityReferenceID: the same trio uspInsertMultipleActivityLog takes. One call can therefore
 * update a ticket and log its changes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EntityFrameworkExtras.EF6;

namespace Jalredex.TicketingSystem.EntityModel
{
    [StoredProcedure("TTS.uspUpdateTicket")]
    public class UspUpdateTicket
    {
        [StoredProcedureParameter(SqlDbType.Int, ParameterName = "TicketContactId")]
        public int TicketContactId { get; set; }

        [StoredProcedureParameter(SqlDbType.Int, ParameterName = "TicketContactModeID")]
        public int TicketContactModeID { get; set; }

        [StoredProcedureParameter(SqlDbType.Int, ParameterName = "TicketTypeID")]
        public int TicketTypeID { get; set; }

        [StoredProcedureParameter(SqlDbType.NVarChar, ParameterName = "CreatedBy")]
        public string CreatedBy { get; set; }

        [StoredProcedureParameter(SqlDbType.NVarChar, ParameterName = "TicketNumber")]
        public string TicketNumber { get; set; }

        [StoredProcedureParameter(SqlDbType.Int, ParameterName = "TicketPriorityID")]
        public int TicketPriorityID { get; set; }

        [StoredProcedureParameter(SqlDbType.Int, ParameterName = "TicketStatusID")]
        public int TicketStatusID { get; set; }

        [StoredProcedureParameter(SqlDbType.NVarChar, ParameterName = "Notes")]
        public string Notes { get; set; }

        [StoredProcedureParameter(SqlDbType.NVarChar, ParameterName = "Resolution")]
        public string Resolution { get; set; }

        [StoredProcedureParameter(SqlDbType.NVarChar, ParameterName = "EscalateTo")]
        public string EscalateTo { get; set; }

        [StoredProcedureParameter(SqlDbType.Bit, ParameterName = "Following")]
        public bool Following { get; set; }

        /// <summary>
        /// DueDate and UpdatedDate are non-nullable and sent as SQL DateTime, whose range starts in
        /// 1753. An unset value (DateTime.MinValue, year 1) falls outside that range, and the call
        /// fails.
        /// </summary>
        [StoredProcedureParameter(SqlDbType.DateTime, ParameterName = "DueDate")]
        public DateTime DueDate { get; set; }

        [StoredProcedureParameter(SqlDbType.DateTime, ParameterName = "UpdatedDate")]
        public DateTime UpdatedDate { get; set; }

        [StoredProcedureParameter(SqlDbType.NVarChar, ParameterName = "SurveyLink")]
        public string SurveyLink { get; set; }

        [StoredProcedureParameter(SqlDbType.Bit, ParameterName = "IsVerifiedContact")]
        public bool IsVerifiedContact { get; set; }

        [StoredProcedureParameter(SqlDbType.Structured, ParameterName = "TicketDetailsData")]
        public List<TicketDetailsData> TicketDetailsData { get; set; }

        [StoredProcedureParameter(SqlDbType.Structured, ParameterName = "ActivitiesData")]
        public List<ActivityDataTest> ActivitiesData { get; set; }

        /// <summary>
        /// ActivityBy and ActivityReferenceID are single values shared by every row in
        /// ActivitiesData, because AuditHelper's rows set neither.
        /// </summary>
        [StoredProcedureParameter(SqlDbType.NVarChar, ParameterName = "ActivityBy")]
        public string ActivityBy { get; set; }

        [StoredProcedureParameter(SqlDbType.Int, ParameterName = "ActivityReferenceID")]
        public int ActivityReferenceID { get; set; }
    }
}
