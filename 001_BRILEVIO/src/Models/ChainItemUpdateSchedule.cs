using System;

namespace BRILEVIO.Models
{
    /// <summary>
    /// When a store is to fetch a chain item (UpdateTime) and when it did (Fetched, null until
    /// the store checks the item in).
    /// </summary>
    public class ChainItemUpdateSchedule
    {
        public int Id { get; set; }
        public int ItemId { get; set; }
        public int StoreId { get; set; }
        public DateTime UpdateTime { get; set; }
        public DateTime? Fetched { get; set; }
    }
}
