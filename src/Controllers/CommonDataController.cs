/*
 * Serves the country and state lookup lists as JSON. Each GET awaits the matching
 * CommonDataRepository task, so the request thread is not held while the repository works.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using Jalredex.TicketingSystem.API.Models;
using Jalredex.TicketingSystem.API.Repository;

namespace Jalredex.TicketingSystem.API.Controllers
{
    public class CommonDataController : ApiController
    {
        readonly ICommonDataRepository _commonDataRepository = new CommonDataRepository();

        [HttpGet]
        public async Task<IEnumerable<CountryDto>> GetAllCountries()
        {
            return await _commonDataRepository.GetAllCountries();
        }

        [HttpGet]
        public async Task<IEnumerable<StateDto>> GetAllStates()
        {
            return await _commonDataRepository.GetAllStates();
        }
    }
}
