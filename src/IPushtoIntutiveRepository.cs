/*
 * Contract for creating a customer in the Intutive database from a PushtoIntutive request and for
 * reading its customer type and payment term choice lists.
 */
using System.Collections.Generic;
using System.Data.Entity;
using Jalredex.TicketingSystem.EntityModel;
using Jalredex.TicketingSystem.API.Models;

namespace Jalredex.TicketingSystem.API.Repository
{
    public interface IPushtoIntutiveRepository
    {
        TTS_uspAddNewCustomer_Result Add(PushtoIntutive pushtoIntutive);
        int SaveChanges();
        void Dispose(bool disposing);
        List<CustomerTypeDto> GetCustomerType();
        List<PaymentDescriptionDto> GetPaymentDescription();
    }
}
