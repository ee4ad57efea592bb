using System.Collections.Generic;
using System.Linq;
using Jalredex.TicketingSystem.EntityModel;

namespace Jalredex.TicketingSystem.API.Helper
{
    /// <summary>
    /// An application user, with the mail address that notifications go to.
    /// </summary>
    public class User
    {
        public string UserName { get; set; }
        public string Email { get; set; }

        public List<User> GetAllUsers()
        {
            using (var context = new Ralteto_DatabaseEntities())
            {
                return context.Database.SqlQuery<User>("SELECT \"UserName\", \"Email\" FROM \"dbo\".\"Users\"").ToList();
            }
        }
    }
}
