using System;

namespace BRILEVIO.Models.SQL
{
    /// <summary>
    /// A row of the procedure SalesPerHour: net sales of a region in one half-hour slot.
    /// </summary>
    public class SalesPerHourSql
    {
        public decimal nettobelopp { get; set; }
        public DateTime kassadatum { get; set; }
        public int regionid { get; set; }
    }
}
