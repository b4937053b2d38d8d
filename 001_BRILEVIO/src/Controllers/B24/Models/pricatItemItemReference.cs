namespace BRILEVIO.Controllers.B24.Models
{
    /// <summary>
    /// A reference of a PRICAT item: its name (e.g. itemId), coding (e.g. EAN13) and value.
    /// </summary>
    public class pricatItemItemReference
    {
        public string name { get; set; }
        public string coding { get; set; }
        public string Value { get; set; }
    }
}
