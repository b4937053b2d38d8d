using System;
using System.Collections.Generic;

namespace BRILEVIO.Models
{
    /// <summary>
    /// Temporary price of a chain item for the stores in TemporaryPriceStores (tillfalligtpris).
    /// TimeFrom and TimeTo are times of day as text ("08:30"); blank means the whole day.
    /// </summary>
    public class TemporaryPrice
    {
        public int Id { get; set; }
        public ChainItem ChainItem { get; set; }
        public ChainCustomerCategory ChainCustomerCategory { get; set; }
        public DateTime DateFrom { get; set; }
        /// <summary>
        /// No value means the price has no end date.
        /// </summary>
        public DateTime? DateTo { get; set; }
        public string TimeFrom { get; set; }
        public string TimeTo { get; set; }
        public decimal Price { get; set; }
        public string Text { get; set; }
        public bool Monday { get; set; }
        public bool Tuesday { get; set; }
        public bool Wednesday { get; set; }
        public bool Thursday { get; set; }
        public bool Friday { get; set; }
        public bool Saturday { get; set; }
        public bool Sunday { get; set; }
        /// <summary>
        /// True when the price was deleted at head office; the till then removes its copy.
        /// </summary>
        public bool Removed { get; set; }
        public List<TemporaryPriceStore> TemporaryPriceStores { get; set; }
    }
}
