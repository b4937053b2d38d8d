/*
 * Data for one sales-per-hour chart. It holds the base series for DateFrom_01 to DateTo_01, extra
 * comparison series with their own label, date and row lists, the store and currency, and where
 * the chart image is found.
 */
using System;
using System.Collections.Generic;

namespace BRILEVIO.Models
{
    /// <summary>
    /// The sales-per-hour chart: the time-slot labels (_x and one label list per extra series),
    /// the series, and the chart image at Path + Date.
    /// </summary>
    public class ChartResult
    {
        public string Path { get; set; }
        public string Date { get; set; }
        public List<string> _x { get; set; }
        /// <summary>
        /// Both series and all six Rows lists start empty, so points can be added at once; the
        /// label and date string lists start null and must be set before use.
        /// </summary>
        public ChartSeries Series_01 { get; set; } = new ChartSeries();
        public ChartSeries Series_02 { get; set; } = new ChartSeries();
        public List<string> DateFrom_02 { get; set; }
        public List<string> DateTo_02 { get; set; }
        public List<string> DateFrom_03 { get; set; }
        public List<string> DateTo_03 { get; set; }
        public List<string> DateFrom_04 { get; set; }
        public List<string> DateTo_04 { get; set; }
        public List<decimal> Rows_02 { get; set; } = new List<decimal>();
        public List<decimal> Rows_02_two { get; set; } = new List<decimal>();
        public List<decimal> Rows_03 { get; set; } = new List<decimal>();
        public List<decimal> Rows_03_two { get; set; } = new List<decimal>();
        public List<decimal> Rows_04 { get; set; } = new List<decimal>();
        public List<decimal> Rows_04_two { get; set; } = new List<decimal>();
        /// <summary>
        /// One location text per series, numbered the same way as the series.
        /// </summary>
        public string LocationString_01 { get; set; }
        public string LocationString_02 { get; set; }
        public string LocationString_03 { get; set; }
        public string LocationString_04 { get; set; }
        /// <summary>
        /// These are DateTime values, while the extra series keep their from and to dates as string
        /// lists.
        /// </summary>
        public DateTime DateFrom_01 { get; set; }
        public DateTime DateTo_01 { get; set; }
        public DateTime Extra01DateFrom { get; set; }
        public DateTime Extra01DateTo { get; set; }
        public int StoreId { get; set; }
        public string Store { get; set; }
        public string Currency { get; set; }
    }
}
