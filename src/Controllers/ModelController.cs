/*
 * Serves two read-only lists as JSON, model warranties and models, each taken straight from the
 * ModelRepository created with the controller.
 */
using System.Collections.Generic;
using System.Web.Http;
using Jalredex.TicketingSystem.API.Models;
using Jalredex.TicketingSystem.API.Repository;
using Jalredex.TicketingSystem.EntityModel;

namespace Jalredex.TicketingSystem.API.Controllers
{
    public class ModelController : ApiController
    {
        readonly IModelRepository _modelRepository = new ModelRepository();

        /// <summary>
        /// The route uses the method name, so clients call ModelWarrenties with that spelling.
        /// </summary>
        [HttpGet]
        public List<ModelWarranty> ModelWarrenties()
        {
            return _modelRepository.ModelWarrenties();
        }

        [HttpGet]
        public List<ModelDto> Models()
        {
            return _modelRepository.Models();
        }
    }
}
