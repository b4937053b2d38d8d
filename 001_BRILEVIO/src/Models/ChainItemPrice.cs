namespace BRILEVIO.Models
{
    /// <summary>
    /// Buy and sell price of a chain item in one region; BuyPrice is null when it is left out.
    /// </summary>
    public class ChainItemPrice
    {
        public int Id { get; set; }
        public int RegionId { get; set; }
        public decimal? BuyPrice { get; set; }
        public decimal Sellprice { get; set; }
    }
}
