namespace BRILEVIO.Models
{
    /// <summary>
    /// The name of a store department in one country (LandId).
    /// </summary>
    public class StoreDepartmentName
    {
        public int Id { get; set; }
        public int LandId { get; set; }
        public string Name { get; set; }
    }
}
