/*
 * Holds one decimal lagersaldo for an artiklarbutik at a lagerplatser entry, both linked by int id
 * and reference; decimal allows fractional lagersaldo values.
 */
namespace BRILEVIO.Entities
{
    public partial class lagersaldoartiklarbutik
    {
        public int id { get; set; }
        public int lagerplatsid { get; set; }
        public int artiklarkunderid { get; set; }
        public decimal lagersaldo { get; set; }

        public virtual artiklarbutik artiklarbutik { get; set; }
        public virtual lagerplatser lagerplatser { get; set; }
    }
}
