using System.Collections.Generic;

namespace BRILEVIO.Models
{
    /// <summary>
    /// A store category (butikskategorier). StoreIds lists the stores placed in it when the
    /// category is saved.
    /// </summary>
    public class StoreCategory
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool Removed { get; set; }
        public List<int> StoreIds { get; set; }
    }
}
