/*
 * Declares a single operation that records an ErrorLog entry and returns nothing.
 */
using Jalredex.TicketingSystem.EntityModel;

namespace Jalredex.TicketingSystem.API.Repository
{
    public interface IErrorRepository
    {
        void LogError(ErrorLog errorLog);
    }
}
