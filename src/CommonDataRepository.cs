/*
 * Reads the country and state lists as small DTOs for selection lists, each through an
 * asynchronous query in its own context. Both queries project only the id, the name and the
 * selected flag, so the database returns no other columns.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Jalredex.TicketingSystem.API.Models;
using Jalredex.TicketingSystem.EntityModel;

namespace Jalredex.TicketingSystem.API.Repository
{
    public class CommonDataRepository : ICommonDataRepository
    {
        /// <summary>
        ///     Method to get all countries
        /// </summary>
        /// <returns>Country</returns>
        public async Task<IEnumerable<CountryDto>> GetAllCountries()
        {
            using (var _jalredexDb = new Ralteto_DatabaseEntities())
            {
                // The Select is translated into the SQL query, and ToListAsync materializes the
                // rows before the using block disposes the context.
                var countries = await _jalredexDb.Countries.Select(x => new CountryDto
                {
                    Id = x.CountryId,
                    Name = x.CounrtyName,
                    Selected = x.IsSelected
                }).ToListAsync();

                return countries;
            }
        }

        /// <summary>
        ///     Method to get all States
        /// </summary>
        /// <returns>State</returns>
        public async Task<IEnumerable<StateDto>> GetAllStates()
        {
            using (var _jalredexDb = new Ralteto_DatabaseEntities())
            {
                // Same pattern as the countries query: the projection runs in SQL and the list is
                // complete before disposal.
                var states = await _jalredexDb.States.Select(x => new StateDto
                {
                    Id = x.Id,
                    Name = x.StateName,
                    Selected = x.IsSelected
                }).ToListAsync();

                return states;
            }
        }
    }
}
