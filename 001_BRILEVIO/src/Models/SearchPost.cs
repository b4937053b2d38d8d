using System.Collections.Generic;
using BRILEVIO.Enums;

namespace BRILEVIO.Models
{
    /// <summary>
    /// A quick search: the text, the most hits per kind (Results), the stores to look in and the
    /// kinds to search (none means the store-level and chain-level kinds).
    /// </summary>
    public class SearchPost
    {
        public string SearchString { get; set; }
        public int Results { get; set; }
        public List<int> StoreIds { get; set; }
        public List<HkType> Types { get; set; }
    }
}
