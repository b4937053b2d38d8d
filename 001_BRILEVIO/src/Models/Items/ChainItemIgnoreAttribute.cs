namespace BRILEVIO.Models.Items
{
    /// <summary>
    /// Which chain-item fields the stores leave as they are when they fetch chain items
    /// (artiklarregion_ignoreraattribut). IgnoreExisting: items the store has already are not
    /// changed.
    /// </summary>
    public class ChainItemIgnoreAttribute
    {
        public int Id { get; set; }
        public bool Description { get; set; }
        public bool Barcode { get; set; }
        public bool CatalogueNo { get; set; }
        public bool Supplier { get; set; }
        public bool BuyPrice { get; set; }
        public bool ExtraFields { get; set; }
        public bool IgnoreExisting { get; set; }
    }
}
