namespace BRILEVIO.Models
{
    /// <summary>
    /// The description of a chain item in one region.
    /// </summary>
    public class ChainItemDescription
    {
        public int Id { get; set; }
        public int RegionId { get; set; }
        public string Description { get; set; }
    }
}
