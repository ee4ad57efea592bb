/*
 * An article category: a name and its SefName.
 */
namespace Jalredex.KnowledgeBase.API.Models
{
    public class CategoryViewModel
    {
        public string Name { get; set; }
        public string SefName { get; set; }
    }
}
