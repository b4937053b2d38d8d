/*
 * Transfer model for a chain item. It bundles the item's core fields with its department,
 * supplier, per-region descriptions and prices, alternate barcodes, and per-store update
 * schedules.
 */
using System.Collections.Generic;
using BRILEVIO.Enums;

namespace BRILEVIO.Models
{
    /// <summary>
    /// A chain item (artiklarregion), matched by ItemNumber. Id -1 marks a new item. The update
    /// schedules say which stores are to fetch it.
    /// </summary>
    public class ChainItem
    {
        public int Id { get; set; }
        public string ItemNumber { get; set; }
        public string BarCode { get; set; }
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
        /// Nullable, so an item may carry no import source.
        /// </summary>
        public ImportSource? ImportSource { get; set; }
        /// <summary>
        /// Nullable id; null when none is stored.
        /// </summary>
        public int? B24PricatId { get; set; }
        public ChainDepartment ChainDepartment { get; set; }
        public StoreDepartment StoreDepartment { get; set; }
        public ChainSupplier ChainSupplier { get; set; }
        public List<ChainItemDescription> ChainItemDescriptions { get; set; }
        /// <summary>
        /// Holds one entry per region, each tied to its region by RegionId.
        /// </summary>
        public List<ChainItemPrice> ChainItemPrices { get; set; }
        public List<AlternateBarcode> AlternateBarcodes { get; set; }
        /// <summary>
        /// Holds one entry per store that is to fetch this item; an entry whose Fetched is null
        /// belongs to a store that has not yet fetched it.
        /// </summary>
        public List<ChainItemUpdateSchedule> ChainItemUpdateSchedules { get; set; }
    }
}
