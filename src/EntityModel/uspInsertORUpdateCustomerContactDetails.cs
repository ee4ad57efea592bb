/*
 * Parameter object for TTS.uspInsertORUpdateCustomerContactDetails that sends the contacts to sync
 * as rows of one table-valued parameter.
 */
using System.Collections.Generic;
using System.Data;
using EntityFrameworkExtras.EF6;

namespace Jalredex.TicketingSystem.EntityModel
{
    [StoredProcedure("TTS.uspInsertORUpdateCustomerContactDetails")]
    public class uspInsertORUpdateCustomerContactDetails
    {
        [StoredProcedureParameter(SqlDbType.Structured, ParameterName = "CustomerContactToSync")]
        public List<CustomerContactTest> CustomerContactToSync { get; set; }
    }
}
