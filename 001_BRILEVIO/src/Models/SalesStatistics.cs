using System;

namespace BRILEVIO.Models
{
    /// <summary>
    /// One row of statistikForsaljning: a store's sales totals for one till date.
    /// </summary>
    public class SalesStatistics
    {
        public int Id { get; set; }
        public int Reciepts { get; set; }
        public decimal Amount { get; set; }
        public decimal Net { get; set; }
        public decimal InPrice { get; set; }
        public decimal Profit { get; set; }
        public decimal TG { get; set; }
        public DateTime Date { get; set; }
        public int StoreId { get; set; }
        public int RegionId { get; set; }
        public bool ValidExchangeRate { get; set; }
    }
}
