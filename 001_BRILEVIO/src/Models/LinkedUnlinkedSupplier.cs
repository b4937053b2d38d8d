namespace BRILEVIO.Models
{
    /// <summary>
    /// A store supplier in the lists of linked and unlinked suppliers; the chain supplier is set
    /// only for linked ones.
    /// </summary>
    public class LinkedUnlinkedSupplier
    {
        public int StoreSupplierId { get; set; }
        public string StoreSupplierName { get; set; }
        public int ChainSupplierId { get; set; }
        public string ChainSupplierName { get; set; }
        public string StoreName { get; set; }
    }
}
