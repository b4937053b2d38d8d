using System;

namespace BRILEVIO.Models
{
    /// <summary>
    /// Sales figures as read, before grouping: per store and day, per sold row, or per time of day
    /// for the sales-per-hour chart.
    /// </summary>
    public class RawStatistics
    {
        public int StoreId { get; set; }
        public string Name { get; set; }
        public int RegionId { get; set; }
        public DateTime Date { get; set; }
        public int Reciepts { get; set; }
        public int RecieptId { get; set; }
        public string TerminalId { get; set; }
        public string CashierId { get; set; }
        public int PrintCounter { get; set; }
        public decimal Turnover { get; set; }
        public decimal Margin { get; set; }
        public decimal AverageReciept { get; set; }
        public decimal Amount { get; set; }
        public decimal BuyPrice { get; set; }
        public decimal BuyPriceNetto { get; set; }
        public decimal Discounted { get; set; }
        public decimal ArticlePrice { get; set; }
        public int ArticleNr { get; set; }
        public string ArticleColour { get; set; }
        public string ArticleSize { get; set; }
        public bool IsReturnedArticle { get; set; }
        public bool ValidExchangeRate { get; set; }
    }
}
