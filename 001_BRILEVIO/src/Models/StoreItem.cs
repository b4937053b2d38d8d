/*
 * Holds one store item as the code passes it around: its till codes, twelve free-text extras,
 * unit, deleted flag, department and supplier, with lists of its per-country prices and
 * descriptions, stock per storage spot, extra barcodes and goods-in lines.
 */
using System.Collections.Generic;

namespace BRILEVIO.Models
{
    /// <summary>
    /// An item (artiklarbutik) of one store. ItemId is the item's code in the till (varukod); the
    /// store is the one of its StoreDepartment.
    /// </summary>
    public class StoreItem
    {
        public int Id { get; set; }
        public int ItemId { get; set; }
        public string ItemNumber { get; set; }
        public string Barcode { get; set; }
        public string CatalogNumber { get; set; }
        public string Extra1 { get; set; }
        public string Extra2 { get; set; }
        public string Extra3 { get; set; }
        public string Extra4 { get; set; }
        public string Extra5 { get; set; }
        public string Extra6 { get; set; }
        public string Extra7 { get; set; }
        public string Extra8 { get; set; }
        public string Extra9 { get; set; }
        public string Extra10 { get; set; }
        public string Extra11 { get; set; }
        public string Extra12 { get; set; }
        public Unit Unit { get; set; }
        public bool Deleted { get; set; }
        /// <summary>
        /// The item has no StoreId field of its own, so the store can only be read from this
        /// department's StoreId.
        /// </summary>
        public StoreDepartment StoreDepartment { get; set; }
        public Supplier Supplier { get; set; }
        public List<StoreItemPrice> StoreItemPrices { get; set; }
        public List<StoreItemDescription> StoreItemDescriptions { get; set; }
        public List<StoreItemStorageAmount> StoreItemStorageAmounts { get; set; }
        public List<AlternateBarcode> AlternateBarcodes { get; set; }
        public List<StoreItemDelivery> Deliveries { get; set; }
    }
}
