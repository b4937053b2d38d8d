using System.Collections.Generic;

namespace BRILEVIO.Models
{
    /// <summary>
    /// A region of the chain: one country's stores. StorageSpots is filled only when a store
    /// authenticates (its default storage spot); the region lists leave it null.
    /// </summary>
    public class Region
    {
        public int Id { get; set; }
        public int ChainId { get; set; }
        public string Name { get; set; }
        public string RegionDescription { get; set; }
        public Country Country { get; set; }
        public List<StorageSpot> StorageSpots { get; set; }
    }
}
