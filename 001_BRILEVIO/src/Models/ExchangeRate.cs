using System;

namespace BRILEVIO.Models
{
    /// <summary>
    /// Rate of a currency (valutakurser) valid from DateFrom through DateTo.
    /// </summary>
    public class ExchangeRate
    {
        public int Id { get; set; }
        public Currency Currency { get; set; }
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        public decimal Rate { get; set; }
    }
}
