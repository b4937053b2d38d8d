using System;

namespace BRILEVIO.Models
{
    /// <summary>
    /// A department row of the statistics grid and the export: ID is the chain department.
    /// </summary>
    public class SalesStatisticsRow
    {
        public int ID { get; set; }
        public int StoreId { get; set; }
        public string Name { get; set; }
        public decimal Sales { get; set; }
        public decimal TG { get; set; }
        public decimal Revenue { get; set; }
        public decimal Profit { get; set; }
        public DateTime SalesDate { get; set; }
    }
}
