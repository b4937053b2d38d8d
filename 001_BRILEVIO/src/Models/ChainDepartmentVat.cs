namespace BRILEVIO.Models
{
    /// <summary>
    /// The VAT rate of a chain department in one region.
    /// </summary>
    public class ChainDepartmentVat
    {
        public int Id { get; set; }
        public int RegionId { get; set; }
        public Vat Vat { get; set; }
    }
}
