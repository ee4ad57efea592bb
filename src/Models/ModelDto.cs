/*
 * A selectable model: an integer id, the model name and an IsSelected flag.
 */
namespace Jalredex.TicketingSystem.API.Models
{
    public class ModelDto
    {
        public int Id { get; set; }
        public string Model { get; set; }
        public bool IsSelected { get; set; }
    }
}
