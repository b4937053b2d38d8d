namespace BRILEVIO.Models
{
    /// <summary>
    /// A store item found by the item search, with its stock.
    /// </summary>
    public class StockItem
    {
        public int ID { get; set; }
        public int StoreID { get; set; }
        public string StoreName { get; set; }
        public string ItemNo { get; set; }
        public string CatalogNo { get; set; }
        public string Barcode { get; set; }
        public string Description { get; set; }
        public decimal StockBalance { get; set; }
    }
}
