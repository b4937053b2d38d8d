/*
 * A per-item sales row for one store and till date, nested under a department row through
 * SalesStatisticsDepartmentId. It carries the item's identity, sales figures, supplier and
 * delivery data.
 */
using System;

namespace BRILEVIO.Models
{
    /// <summary>
    /// One row of statistikForsaljningArtiklar: a store item's sales for one till date.
    /// </summary>
    public class SalesStatisticsItem
    {
        public int Id { get; set; }
        /// <summary>
        /// Id of the SalesStatisticsDepartment row this item row belongs to.
        /// </summary>
        public int SalesStatisticsDepartmentId { get; set; }
        public int StoreId { get; set; }
        public int DepartmentId { get; set; }
        public string DepartmentName { get; set; }
        public int StoreItemId { get; set; }
        public string ItemNumber { get; set; }
        public string CatalogueNumber { get; set; }
        public string ItemName { get; set; }
        public DateTime Date { get; set; }
        public int Reciepts { get; set; }
        public decimal AmountSold { get; set; }
        public decimal Net { get; set; }
        public decimal InPrice { get; set; }
        public decimal Profit { get; set; }
        public decimal TG { get; set; }
        /// <summary>
        /// Null when the row has no store supplier.
        /// </summary>
        public int? StoreSupplierId { get; set; }
        public string SupplierName { get; set; }
        public decimal SellPrice { get; set; }
        public decimal QuantityDelivered { get; set; }
        /// <summary>
        /// Null when no first delivery date is held for the item.
        /// </summary>
        public DateTime? DateFirstDelivered { get; set; }
        public bool ValidExchangeRate { get; set; }
    }
}
