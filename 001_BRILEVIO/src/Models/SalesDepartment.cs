/*
 * One department line of a sale, holding its accounts, VAT rate, VMB flag and the gross, discount,
 * net, VAT and quantity figures for that department.
 */
namespace BRILEVIO.Models
{
    public class SalesDepartment
    {
        public int GruppId { get; set; }
        /// <summary>
        /// Points back to the owning Sales record by id.
        /// </summary>
        public int SalesId { get; set; }
        public SalesItem SalesItem { get; set; }
        public string Name { get; set; }
        public decimal Vat { get; set; }
        public string Account { get; set; }
        public string IncomeAccount { get; set; }
        public string SalesAccount { get; set; }
        public bool Vmb { get; set; }
        public string SpcsAccount { get; set; }
        public decimal Amount { get; set; }
        public decimal Discount { get; set; }
        public decimal SalesNetAmount { get; set; }
        public decimal SalesVatAmount { get; set; }
        public decimal SalesQty { get; set; }
        /// <summary>
        /// Nullable, so a line can carry no buy price at all, unlike the other amounts, which
        /// default to 0.
        /// </summary>
        public decimal? BuyPrice { get; set; }
    }
}
