/*
 * Bundles one CustomerInformation, one CorporateAddress and one ShippingContactInformation into a
 * single object.
 */
namespace Jalredex.TicketingSystem.API.Models
{
    public class PushtoIntutive
    {
        public CustomerInformation CustomerInformation { get; set; }
        public CorporateAddress CorporateAddress { get; set; }
        public ShippingContactInformation ShippingContactInformation { get; set; }
    }
}
