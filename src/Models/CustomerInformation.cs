/*
 * Company-level data for PushtoIntutive, all strings, including a default payment term and a
 * customer type.
 */
namespace Jalredex.TicketingSystem.API.Models
{
    public class CustomerInformation
    {
        public string CorporateName { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Extension { get; set; }
        public string Fax { get; set; }
        public string DefaultPaymentTerm { get; set; }
        public string CustomerType { get; set; }
    }
}
