/*
 * Links an id to a Vat record holding country id and rate.
 */
namespace BRILEVIO.Models
{
    public class StoreDepartmentVat
    {
        public int Id { get; set; }
        public Vat Vat { get; set; }
    }
}
