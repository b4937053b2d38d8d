using System;
using System.Collections.Generic;

namespace BRILEVIO.Models
{
    /// <summary>
    /// The sales-per-hour chart's request: the period and a comparison (Extra) period, the
    /// statistics per time of day that the web office has already fetched, and up to three more
    /// series (Extra02..04) with their previous-period values.
    /// </summary>
    public class SalesPerHour
    {
        public int StoreId { get; set; }
        public int RegionId { get; set; }
        /// <summary>
        /// The procedure SalesPerHour's @typ: 0 all sales, 1 receipts only (no customer), 2 invoices
        /// only (customer sales).
        /// </summary>
        public int Channel { get; set; }
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        public DateTime ExtraDateFrom { get; set; }
        public DateTime ExtraDateTo { get; set; }
        public List<RawStatistics> Statistics { get; set; }
        public SalesPerHourExtra Extra02 { get; set; }
        public SalesPerHourExtra Extra03 { get; set; }
        public SalesPerHourExtra Extra04 { get; set; }
        public string DateFrom_01_string { get; set; }
        public string DateFrom_02_string { get; set; }
        public string DateFrom_03_string { get; set; }
        public string DateFrom_04_string { get; set; }
    }
}
