/*
 * Serves the model warranty list from a static cache shared by all instances, filled from the
 * database on first use. A reduced model list is derived from it.
 */
using System.Collections.Generic;
using System.Linq;
using Jalredex.TicketingSystem.API.Models;
using Jalredex.TicketingSystem.EntityModel;

namespace Jalredex.TicketingSystem.API.Repository
{
    public class ModelRepository : IModelRepository
    {
        /// <summary>
        ///     cached ModelWaranty searching of models
        /// </summary>
        private static List<ModelWarranty> _models = new List<ModelWarranty>();

        /// <summary>
        ///     Model warrenty
        /// </summary>
        /// <returns>Model warraney</returns>
        public List<ModelWarranty> ModelWarrenties()
        {
            // The cache is filled only while it is empty, so an empty table is queried again on
            // every call. Once rows are loaded, later database changes are not seen.
            if (_models == null || _models.Count == 0)
            {
                using (var context = new Ralteto_DatabaseEntities())
                {
                    _models = context.ModelWarranties.ToList();
                }
            }

            // The shared list itself is returned, so a caller that changes it changes the cache
            // for every instance.
            return _models;
        }

        public List<ModelDto> Models()
        {
            // Rebuilt from the cache on each call, so no query runs once the cache is filled.
            return ModelWarrenties().Select(x => new ModelDto { Id = x.ModelId, Model = x.Model, IsSelected = x.IsSelected }).ToList();
        }
    }
}
