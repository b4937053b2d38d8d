using System;

namespace BRILEVIO.Models.SQL
{
    /// <summary>
    /// A sold department row of a receipt, as DetailedStatisticsSQL reads it.
    /// </summary>
    public class DetailedStatisticsSqlRow
    {
        public int butiksid { get; set; }
        public int regionid { get; set; }
        public int kvittonr { get; set; }
        public string terminalid { get; set; }
        public string sign { get; set; }
        public DateTime kassadatum { get; set; }
        public decimal nettobelopp { get; set; }
        public decimal antal { get; set; }
        public decimal rabatt { get; set; }
        /// <summary>Buy price of the row (buy price × quantity).</summary>
        public decimal C2 { get; set; }
        public int printCounter { get; set; }
        public decimal pris { get; set; }
        public decimal C2NettoRabattExVat { get; set; }
        public int artId { get; set; }
        public string blocket { get; set; }
        public string delblock { get; set; }
        public int avitemkod { get; set; }
    }
}
