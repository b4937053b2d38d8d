namespace BRILEVIO.Controllers.B24.Models
{
    /// <summary>
    /// A goods class of a PRICAT item in one registry; in the Customer registry Value is the
    /// chain department id.
    /// </summary>
    public class pricatItemGoodsClass
    {
        public string registry { get; set; }
        public string Value { get; set; }
    }
}
