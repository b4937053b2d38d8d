/*
 * A VAT rate, VatValue, tied to a LandId.
 */
namespace BRILEVIO.Models
{
    public class Vat
    {
        public int Id { get; set; }
        public int LandId { get; set; }
        public decimal VatValue { get; set; }
    }
}
