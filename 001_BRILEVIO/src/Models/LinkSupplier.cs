namespace BRILEVIO.Models
{
    /// <summary>
    /// One link to make: the store supplier and the chain supplier it belongs to.
    /// </summary>
    public class LinkSupplier
    {
        public int StoreSupplierId { get; set; }
        public int ChainSupplierId { get; set; }
    }
}
