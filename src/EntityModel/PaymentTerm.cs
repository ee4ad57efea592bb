/*
 * Payment term row; [Key] marks PMT_ID, which EF's Id naming convention would not pick up.
 */
using System.ComponentModel.DataAnnotations;

namespace Jalredex.TicketingSystem.EntityModel
{
    public class PaymentTerm
    {
        [Key]
        public int PMT_ID { get; set; }
        public string PMT_Description { get; set; }
        public bool PMT_Active { get; set; }
    }
}
