/*
 * One day's sales totals: item amount, net and VAT sums, and discount.
 */
using System;

namespace BRILEVIO.Models
{
    public class DailySales
    {
        public DateTime Day { get; set; }
        public decimal AmountOfItems { get; set; }
        public decimal NetSum { get; set; }
        public decimal VatSum { get; set; }
        public decimal Discount { get; set; }
    }
}
