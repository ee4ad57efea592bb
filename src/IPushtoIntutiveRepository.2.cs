using System.Collections.Generic;
using Jalredex.TicketingSystem.API.Models;
using Jalredex.TicketingSystem.EntityModel;

namespace Jalredex.TicketingSystem.API.Repository
{
    public interface IPushtoIntutiveRepository
    {
        /// <summary>
        /// Returns the stored procedure's result row for the customer being added.
        /// </summary>
        TTS_uspAddNewCustomer_Result Add(PushtoIntutive pushtoIntutive);
        int SaveChanges();
        void Dispose(bool disposing);
        /// <summary>
        /// Lookup lists of customer types and payment descriptions.
        /// </summary>
        List<CustomerTypeDto> GetCustomerType();
        List<PaymentDescriptionDto> GetPaymentDescription();
    }
}
