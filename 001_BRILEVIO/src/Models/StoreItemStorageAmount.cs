namespace BRILEVIO.Models
{
    /// <summary>
    /// The stock of a store item at one storage spot (lagersaldoartiklarbutik).
    /// </summary>
    public class StoreItemStorageAmount
    {
        public int Id { get; set; }
        public decimal Amount { get; set; }
        public StorageSpot StorageSpot { get; set; }
    }
}
