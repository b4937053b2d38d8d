using System.Collections.Generic;

namespace BRILEVIO.Models
{
    /// <summary>
    /// A set of sizes (storleksuppsattningar). A size with Id 0 or less is new.
    /// </summary>
    public class SizeCollection
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<SizeCollectionColumn> Sizes { get; set; }
    }
}
