namespace BRILEVIO.Models
{
    /// <summary>
    /// Which fields an import leaves as they are on chain items that exist already. Each property
    /// is stored as a key/value row under its own name (ignoreraattributkedjeartikelimport).
    /// </summary>
    public class IgnoreAttributeChainItemImport
    {
        public bool Description { get; set; }
        public bool Barcode { get; set; }
        public bool CatalogNumber { get; set; }
        public bool Supplier { get; set; }
        public bool Department { get; set; }
        public bool Unit { get; set; }
        public bool BuyPrice { get; set; }
        public bool SellPrice { get; set; }
        public bool IgnoreExisting { get; set; }
        public bool Extra1 { get; set; }
        public bool Extra2 { get; set; }
        public bool Extra3 { get; set; }
        public bool Extra4 { get; set; }
        public bool Extra5 { get; set; }
        public bool Extra6 { get; set; }
        public bool Extra7 { get; set; }
        public bool Extra8 { get; set; }
        public bool Extra9 { get; set; }
        public bool Extra10 { get; set; }
        public bool Extra11 { get; set; }
        public bool Extra12 { get; set; }
    }
}
