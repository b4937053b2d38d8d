namespace BRILEVIO.Controllers.B24.Models
{
    /// <summary>
    /// A named property of a PRICAT item (e.g. description, unitOfMeasure).
    /// </summary>
    public class pricatItemProperty
    {
        public string name { get; set; }
        public string Value { get; set; }
    }
}
