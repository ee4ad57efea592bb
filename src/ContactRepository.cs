using System.Collections.Generic;
using System.Linq;
using Jalredex.TicketingSystem.EntityModel;

namespace Jalredex.TicketingSystem.API.Repository
{
    public class ContactRepository : IContactRepository
    {
        /// <summary>
        ///     On behalf call, getting list of contacts
        /// </summary>
        /// <param name="callerId"></param>
        /// <returns></returns>
        public List<uspGetContacts_Result> GetContactsByPhoneNo(string callerId)
        {
            using (var context = new Ralteto_DatabaseEntities())
            {
                return context.uspGetContacts(callerId).ToList();
            }
        }
    }
}
