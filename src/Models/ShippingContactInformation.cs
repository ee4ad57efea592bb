/*
 * The shipping contact inside PushtoIntutive: first and last name, email and phone, all as
 * strings.
 */
namespace Jalredex.TicketingSystem.API.Models
{
    public class ShippingContactInformation
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
    }
}
