using System;

namespace BRILEVIO.Classes
{
    /// <summary>
    /// One receipt of the detailed statistics: Amount counts sold units, Refund returned ones
    /// (negative).
    /// </summary>
    public class DetailedStatisticsResponseContract
    {
        public DateTime Date { get; set; }
        public int RecieptId { get; set; }
        public int StoreId { get; set; }
        public int RegionId { get; set; }
        public string TerminalId { get; set; }
        public string CashierId { get; set; }
        public decimal Amount { get; set; }
        public decimal Refund { get; set; }
        public decimal SalesTurnover { get; set; }
        public decimal Discounted { get; set; }
        public bool ValidExchangeRate { get; set; }
    }
}
