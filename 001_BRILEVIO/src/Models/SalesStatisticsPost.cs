using System;

namespace BRILEVIO.Models
{
    /// <summary>
    /// The web office's selection for statistics and store lists: a period, the stores and
    /// regions chosen, and the currency to show amounts in (valutor id).
    /// </summary>
    public class SalesStatisticsPost
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int[] StoreIDs { get; set; }
        public int[] RegionIDs { get; set; }
        public int CurrencyId { get; set; }
    }
}
