using System.Collections.Generic;

namespace BRILEVIO.Models
{
    /// <summary>
    /// A chain department (varugrupperregion) with its names and VAT rates per region and the
    /// regions it is used in.
    /// </summary>
    public class ChainDepartment
    {
        public int Id { get; set; }
        public string Account { get; set; }
        public string IncomeAccount { get; set; }
        public string SalesAccount { get; set; }
        public string SpcsAccount { get; set; }
        public bool Sales { get; set; }
        public bool Vmb { get; set; }
        public List<ChainDepartmentName> ChainDepartmentNames { get; set; }
        public List<ChainDepartmentVat> ChainDepartmentVats { get; set; }
        public List<Region> Regions { get; set; }
    }
}
