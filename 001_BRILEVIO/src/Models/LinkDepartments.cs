namespace BRILEVIO.Models
{
    /// <summary>
    /// One link to make: the store department and the chain department it belongs to.
    /// </summary>
    public class LinkDepartments
    {
        public int StoreDepartmentId { get; set; }
        public int ChainDepartmentId { get; set; }
    }
}
