using System;

namespace BRILEVIO.Models.Reports
{
    /// <summary>
    /// The slow-movers report's selection: items of the store not sold since SalesDate and not
    /// delivered since DeliveryDate, with stock values in the currency CurrencyId (valutor id).
    /// </summary>
    public class ShelfWarmerPost
    {
        public DateTime SalesDate { get; set; }
        public DateTime DeliveryDate { get; set; }
        public int StoreId { get; set; }
        public int CurrencyId { get; set; }
    }
}
