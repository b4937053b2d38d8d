namespace BRILEVIO.Models
{
    /// <summary>
    /// A storage spot (lagerplatser) of a store; CustomerId is the store's id. IsDefault marks
    /// the store's standard spot.
    /// </summary>
    public class StorageSpot
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
        public string Description { get; set; }
        public bool IsDefault { get; set; }
    }
}
