/*
 * Contact row returned by uspGetContacts for a caller id: company, names, email and phone, keyed
 * by CustomerContactID.
 */
namespace Jalredex.TicketingSystem.EntityModel
{
    public class uspGetContacts_Result
    {
        public int CustomerContactID { get; set; }
        public string CompanyName { get; set; }
        public string ContactFirstName { get; set; }
        public string ContactLastName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
    }
}
