namespace BRILEVIO.Models
{
    /// <summary>
    /// Buy and sell price of a store item in one country (LandId).
    /// </summary>
    public class StoreItemPrice
    {
        public int Id { get; set; }
        public int LandId { get; set; }
        public decimal BuyPrice { get; set; }
        public decimal Sellprice { get; set; }
    }
}
