/*
 * A payment option: a name, Descrption text and a selected flag.
 */
namespace Jalredex.TicketingSystem.API.Models
{
    public class PaymentDescriptionDto
    {
        public string Name { get; set; }
        public string Descrption { get; set; }
        public bool Selected { get; set; }
    }
}
