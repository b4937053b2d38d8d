/*
 * Model for a StoreId's list of decimal Adjustments for one Year, with a ValidExchangeRate flag;
 * the constructor starts Adjustments empty.
 */
using System.Collections.Generic;

namespace BRILEVIO.Models
{
    public class AdjustNetSales
    {
        public int Id { get; set; }
        public int StoreId { get; set; }
        public int Year { get; set; }
        public List<decimal> Adjustments { get; set; }
        public bool ValidExchangeRate { get; set; }
        public AdjustNetSales(){ Adjustments = new List<decimal>();}
    }
}
