namespace BRILEVIO.Models.SalesModels
{
    /// <summary>
    /// A store's sales in a period; StoreId -1 is the total row.
    /// </summary>
    public class SalesPerStore
    {
        public int StoreId { get; set; }
        public string StoreName { get; set; }
        public int AmountOfCustomers { get; set; }
        public decimal AmountOfSalesItems { get; set; }
        public decimal AmountOfRefundItems { get; set; }
        public decimal SalesNetAmount { get; set; }
        public decimal RefundNetAmount { get; set; }
        public decimal TotalSales { get; set; }
        public decimal AverageSalesPerCustomer { get; set; }
        public bool ValidExchangeRate { get; set; }
    }
}
