using System;
using System.Collections.Generic;

namespace BRILEVIO.Models
{
    /// <summary>
    /// The points of one chart series: time slot and turnover. A slot may occur once per day of
    /// the period.
    /// </summary>
    public class ChartSeries : List<KeyValuePair<DateTime, decimal>>
    {
        public void Add(DateTime slot, decimal turnover)
        {
            Add(new KeyValuePair<DateTime, decimal>(slot, turnover));
        }
    }
}
