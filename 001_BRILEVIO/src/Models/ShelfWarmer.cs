using System;

namespace BRILEVIO.Models
{
    /// <summary>
    /// A slow-moving item of a store (a row of the procedure ShelfWarmer).
    /// </summary>
    public class ShelfWarmer
    {
        public string ItemNo { get; set; }
        public string Description { get; set; }
        public decimal StockCount { get; set; }
        public decimal StockValue { get; set; }
        public DateTime LastDeliveryDate { get; set; }
        public DateTime LastSaleDate { get; set; }
        public int DaysLastActivity { get; set; }
        public bool ValidExchangeRate { get; set; }
    }
}
