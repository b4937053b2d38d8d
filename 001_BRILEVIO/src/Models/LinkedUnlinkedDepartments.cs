namespace BRILEVIO.Models
{
    /// <summary>
    /// A store department in the lists of linked and unlinked departments; ChainDepartmentName is
    /// set only for linked ones.
    /// </summary>
    public class LinkedUnlinkedDepartments
    {
        public int StoreDepartmentId { get; set; }
        public string StoreDepartmentName { get; set; }
        public string ChainDepartmentName { get; set; }
        public string StoreName { get; set; }
    }
}
