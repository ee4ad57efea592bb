/*
 * Maps a user name to an integer phone extension.
 */
namespace Jalredex.TicketingSystem.EntityModel
{
    public class UserExtension
    {
        public int Id { get; set; }
        public int PhoneExtension { get; set; }
        public string UserName { get; set; }
    }
}
