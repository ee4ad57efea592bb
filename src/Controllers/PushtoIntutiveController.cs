/*
 * Adds a new customer through the repository and serves the customer-type and payment-description
 * lookup lists. Add binds a PushtoIntutive from the JSON body and returns the repository's
 * TTS_uspAddNewCustomer_Result as it is.
 */
using System.Collections.Generic;
using System.Web.Http;
using Jalredex.TicketingSystem.API.Models;
using Jalredex.TicketingSystem.API.Repository;
using Jalredex.TicketingSystem.EntityModel;

namespace Jalredex.TicketingSystem.API.Controllers
{
    public class PushtoIntutiveController : ApiController
    {
        readonly IPushtoIntutiveRepository _pushtoIntutiveRepository = new PushtoIntutiveRepository();

        [HttpPost]
        public TTS_uspAddNewCustomer_Result Add([FromBody] PushtoIntutive pushtoIntutive)
        {
            return _pushtoIntutiveRepository.Add(pushtoIntutive);
        }

        [HttpGet]
        public List<CustomerTypeDto> GetCustomerType()
        {
            return _pushtoIntutiveRepository.GetCustomerType();
        }

        [HttpGet]
        public List<PaymentDescriptionDto> GetPaymentDescription()
        {
            return _pushtoIntutiveRepository.GetPaymentDescription();
        }

        /// <summary>
        /// The repository is released only on a managed dispose; the base call runs in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _pushtoIntutiveRepository.Dispose(disposing);
            }
            base.Dispose(disposing);
        }
    }
}
