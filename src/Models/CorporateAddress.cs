/*
 * A postal address held as plain strings, with the country kept both as a code and as a name.
 */
namespace Jalredex.TicketingSystem.API.Models
{
    public class CorporateAddress
    {
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string CountryCode { get; set; }
        public string Country { get; set; }
        public string PostalCode { get; set; }
    }
}
