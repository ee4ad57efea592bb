/*
 * A keyed row holding a type, a value, an active flag and an ordering number within the type.
 */
using System.ComponentModel.DataAnnotations;

namespace Jalredex.TicketingSystem.EntityModel
{
    public class MMTS
    {
        [Key]
        public int MMTS_ID { get; set; }
        public string MMTS_Type { get; set; }
        public string MMTS_Value { get; set; }
        public bool MMTS_ActiveFlag { get; set; }
        public int MMTS_TypeOrder { get; set; }
    }
}
