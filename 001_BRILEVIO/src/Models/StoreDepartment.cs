using System.Collections.Generic;

namespace BRILEVIO.Models
{
    /// <summary>
    /// A department (varugrupperbutik) of one store. GroupId is the department's number in the
    /// till; a department posted again with the same GroupId and StoreId overwrites the stored one.
    /// </summary>
    public class StoreDepartment
    {
        public int Id { get; set; }
        public int StoreId { get; set; }
        public int GroupId { get; set; }
        public string Account { get; set; }
        public string IncomeAccount { get; set; }
        public string SalesAccount { get; set; }
        public string SpcsAccount { get; set; }
        public bool Sales { get; set; }
        public bool Vmb { get; set; }
        public List<StoreDepartmentName> StoreDepartmentNames { get; set; }
        public List<StoreDepartmentVat> StoreDepartmentVats { get; set; }
    }
}
