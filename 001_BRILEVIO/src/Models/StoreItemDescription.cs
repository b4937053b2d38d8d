using System;

namespace BRILEVIO.Models
{
    /// <summary>
    /// The description of a store item in one country (LandId).
    /// </summary>
    public class StoreItemDescription
    {
        public int Id { get; set; }
        public int LandId { get; set; }
        public string Description { get; set; }
        public string Information { get; set; }
        public DateTime? Date { get; set; }
        public bool Unread { get; set; }
    }
}
