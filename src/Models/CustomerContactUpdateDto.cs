using Jalredex.TicketingSystem.EntityModel;

namespace Jalredex.TicketingSystem.API.Models
{
    /// <summary>
    /// The two contacts OdataRepository.Update compares, posted as one body.
    /// </summary>
    public class CustomerContactUpdateDto
    {
        public CustomerContact ExistingContact { get; set; }
        public CustomerContact NewContact { get; set; }
    }
}
