namespace BRILEVIO.Models
{
    /// <summary>
    /// The item sold on a sales row. ItemId is the till's item code (varukod); StorageAmount is
    /// the till's stock of the item after the sale.
    /// </summary>
    public class SalesItem
    {
        public int Id { get; set; }
        public int ItemId { get; set; }
        public string ItemNumber { get; set; }
        public string Barcode { get; set; }
        public string CatalogNumber { get; set; }
        public string Description { get; set; }
        public string Extra1 { get; set; }
        public string Extra2 { get; set; }
        public string Extra3 { get; set; }
        public string Extra4 { get; set; }
        public decimal BuyPrice { get; set; }
        public decimal SellPrice { get; set; }
        public decimal StorageAmount { get; set; }
        public Supplier Supplier { get; set; }
        public Unit Unit { get; set; }
    }
}
