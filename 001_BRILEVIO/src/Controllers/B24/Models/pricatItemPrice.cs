namespace BRILEVIO.Controllers.B24.Models
{
    /// <summary>
    /// A price of a PRICAT item: its type (e.g. recRetailPrice), currency and amount.
    /// </summary>
    public class pricatItemPrice
    {
        public string type { get; set; }
        public string currency { get; set; }
        public decimal amount { get; set; }
    }
}
