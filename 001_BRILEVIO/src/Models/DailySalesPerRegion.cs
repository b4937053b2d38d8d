/*
 * Pairs a region with its list of per-day sales totals.
 */
using System.Collections.Generic;

namespace BRILEVIO.Models
{
    public class DailySalesPerRegion
    {
        public Region Region { get; set; }
        public List<DailySales> DailySales { get; set; }
    }
}
