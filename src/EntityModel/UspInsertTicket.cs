/*
 * Parameter object for the TTS.uspInsertTicket procedure through EntityFrameworkExtras, where each
 * attributed property becomes one parameter with the given name and SQL type. The ticket's own
 * fields travel as rows of the TicketData table parameter, and its field values as rows of
 * TicketDetailsData. One call therefore sends a whole new ticket along with its contact, contact
 * mode, type, creator and verification flag.
 */
using System.Collections.Generic;
using System.Data;
using EntityFrameworkExtras.EF6;

namespace Jalredex.TicketingSystem.EntityModel
{
    [StoredProcedure("TTS.uspInsertTicket")]
    public class UspInsertTicket
    {
        [StoredProcedureParameter(SqlDbType.Int, ParameterName = "TicketContactId")]
        public int TicketContactId { get; set; }

        [StoredProcedureParameter(SqlDbType.Int, ParameterName = "TicketContactModeID")]
        public int TicketContactModeID { get; set; }

        [StoredProcedureParameter(SqlDbType.Int, ParameterName = "TicketTypeID")]
        public int TicketTypeID { get; set; }

        [StoredProcedureParameter(SqlDbType.NVarChar, ParameterName = "CreatedBy")]
        public string CreatedBy { get; set; }

        [StoredProcedureParameter(SqlDbType.Bit, ParameterName = "IsVerifiedContact")]
        public bool IsVerifiedContact { get; set; }

        [StoredProcedureParameter(SqlDbType.Structured, ParameterName = "TicketData")]
        public List<TicketDataTest> TicketData { get; set; }

        [StoredProcedureParameter(SqlDbType.Structured, ParameterName = "TicketDetailsData")]
        public List<TicketDetailsDataTest> TicketDetailsData { get; set; }
    }
}
