namespace BRILEVIO.Models
{
    /// <summary>
    /// The name of a chain department in one region.
    /// </summary>
    public class ChainDepartmentName
    {
        public int Id { get; set; }
        public int RegionId { get; set; }
        public string Name { get; set; }
    }
}
