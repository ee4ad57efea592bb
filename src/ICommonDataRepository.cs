/*
 * Declares two asynchronous reference-data lookups, one yielding country DTOs and one yielding
 * state DTOs, each returned as a task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalredex.TicketingSystem.API.Models;
using Jalredex.TicketingSystem.EntityModel;

namespace Jalredex.TicketingSystem.API.Repository
{
    public interface ICommonDataRepository
    {
        Task<IEnumerable<CountryDto>> GetAllCountries();
        Task<IEnumerable<StateDto>> GetAllStates();
    }
}
