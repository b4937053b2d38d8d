using System.Collections.Generic;

namespace BRILEVIO.Models
{
    /// <summary>
    /// One extra series of the sales-per-hour chart: its statistics and those of the previous
    /// period, per time of day.
    /// </summary>
    public class SalesPerHourExtra
    {
        public List<RawStatistics> Statistics { get; set; }
        public List<RawStatistics> PreviousStatistics { get; set; }
    }
}
