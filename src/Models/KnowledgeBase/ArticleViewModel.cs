/*
 * An article with title, SefName, content, author and a draft flag. Its category comes both as an
 * id and as a CategoryViewModel, with created and edited times.
 */
using System;

namespace Jalredex.KnowledgeBase.API.Models
{
    public class ArticleViewModel
    {
        public string Title { get; set; }
        public string SefName { get; set; }
        public string Content { get; set; }
        public string Author { get; set; }
        public bool IsDraft { get; set; }
        public int CategoryId { get; set; }
        public CategoryViewModel Category { get; set; }
        public DateTime Created { get; set; }
        public DateTime Edited { get; set; }
    }
}
