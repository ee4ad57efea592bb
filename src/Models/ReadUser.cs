/*
 * Four string properties under their names as they stand: user, userName, first_name and
 * last_name.
 */
namespace Jalredex.TicketingSystem.API.Models
{
    public class ReadUser
    {
        public string user { get; set; }
        public string userName { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
    }
}
