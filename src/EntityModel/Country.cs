/*
 * A country id and name with an IsSelected flag; the name property is spelled CounrtyName.
 */
namespace Jalredex.TicketingSystem.EntityModel
{
    public class Country
    {
        public int CountryId { get; set; }
        public string CounrtyName { get; set; }
        public bool IsSelected { get; set; }
    }
}
