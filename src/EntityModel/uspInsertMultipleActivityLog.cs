/*
 * Parameter object for TTS.uspInsertMultipleActivityLog through EntityFrameworkExtras. The
 * ActivitiesData table parameter carries many audit rows, while ActivityBy and ActivityReferenceID
 * are sent once and cover the whole batch.
 */
using System.Collections.Generic;
using System.Data;
using EntityFrameworkExtras.EF6;

namespace Jalredex.TicketingSystem.EntityModel
{
    [StoredProcedure("TTS.uspInsertMultipleActivityLog")]
    public class uspInsertMultipleActivityLog
    {
        [StoredProcedureParameter(SqlDbType.Structured, ParameterName = "ActivitiesData")]
        public List<ActivityDataTest> ActivitiesData { get; set; }

        [StoredProcedureParameter(SqlDbType.NVarChar, ParameterName = "ActivityBy")]
        public string ActivityBy { get; set; }

        [StoredProcedureParameter(SqlDbType.Int, ParameterName = "ActivityReferenceID")]
        public int ActivityReferenceID { get; set; }
    }
}
