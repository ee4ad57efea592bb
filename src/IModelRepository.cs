/*
 * Declares two synchronous lookups, one returning model warranty entities and the other model
 * DTOs, both as lists.
 */
using System.Collections.Generic;
using Jalredex.TicketingSystem.API.Models;
using Jalredex.TicketingSystem.EntityModel;

namespace Jalredex.TicketingSystem.API.Repository
{
    public interface IModelRepository
    {
        List<ModelWarranty> ModelWarrenties();
        List<ModelDto> Models();
    }
}
