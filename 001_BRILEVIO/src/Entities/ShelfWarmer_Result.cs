/*
 * Result row shape for a query that returns an item's number, description, stock count and value,
 * last delivery and sale dates, and a day count.
 */
namespace BRILEVIO.Entities
{
    using System;
    
    public partial class ShelfWarmer_Result
    {
        public string ItemNo { get; set; }
        public string Description { get; set; }
        public Nullable<decimal> StockCount { get; set; }
        public Nullable<decimal> StockValue { get; set; }
        public System.DateTime LastDeliveryDate { get; set; }
        public System.DateTime LastSaleDate { get; set; }
        /// <summary>
        /// Nullable, so a row may carry no day count even though both dates are required.
        /// </summary>
        public Nullable<int> DaysLastActivity { get; set; }
    }
}
