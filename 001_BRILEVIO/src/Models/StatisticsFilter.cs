using System.Collections.Generic;

namespace BRILEVIO.Models
{
    /// <summary>
    /// The web office's selection for the statistics export. The dates are text in the culture
    /// named by CultureName; empty or null id lists mean no filter.
    /// </summary>
    public class StatisticsFilter
    {
        public string CultureName { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public List<int> StoreIds { get; set; }
        public List<int> DepartmentIds { get; set; }
        public List<string> ItemIds { get; set; }
        public List<int> ChainSupplierIds { get; set; }
        public int CurrencyId { get; set; }
    }
}
