/*
 * A model keyed by ModelId, with its warranty as an int and an IsSelected flag.
 */
using System.ComponentModel.DataAnnotations;

namespace Jalredex.TicketingSystem.EntityModel
{
    public class ModelWarranty
    {
        [Key]
        public int ModelId { get; set; }
        public string Model { get; set; }
        public bool IsSelected { get; set; }
        public int Warrenty { get; set; }
    }
}
