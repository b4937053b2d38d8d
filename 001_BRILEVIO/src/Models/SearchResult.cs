using BRILEVIO.Enums;

namespace BRILEVIO.Models
{
    /// <summary>
    /// One search hit: the id of what was found, the matched text and its kind.
    /// </summary>
    public class SearchResult
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public HkType Type { get; set; }
    }
}
