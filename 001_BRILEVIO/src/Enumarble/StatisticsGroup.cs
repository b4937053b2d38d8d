using System.Collections.Generic;

namespace BRILEVIO.Enumarble
{
    /// <summary>
    /// Totals of a statistics selection with its rows.
    /// </summary>
    public class StatisticsGroup<T>
    {
        public decimal SalesTurnover { get; set; }
        public decimal SalesMargin { get; set; }
        public List<T> Rows { get; set; }
    }
}
