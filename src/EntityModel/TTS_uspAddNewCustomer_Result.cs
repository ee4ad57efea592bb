/*
 * Result row holding a new customer's id and contact Guid.
 */
using System;

namespace Jalredex.TicketingSystem.EntityModel
{
    public class TTS_uspAddNewCustomer_Result
    {
        public string CustomerID { get; set; }
        public Guid UniqueContactID { get; set; }
    }
}
