/*
 * Transfer model for a chain supplier, with the same contact fields as the leverantorerregion
 * entity under English names.
 */
namespace BRILEVIO.Models
{
    /// <summary>
    /// A chain supplier (leverantorerregion). Currency is the id of its currency (valutor).
    /// </summary>
    public class ChainSupplier
    {
        public int Id { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }
        public string OrgNumber { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string PostNumber { get; set; }
        public string City { get; set; }
        public string SupplierNumber { get; set; }
        public string Telephone { get; set; }
        public string Fax { get; set; }
        public string EMail { get; set; }
        public string Contact { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// An id and not the currency's name; the name is in the Currency model's Type.
        /// </summary>
        public int Currency { get; set; }
        public bool UseAutomaticOrder { get; set; }
        /// <summary>
        /// Nullable, so a supplier may have no amount set.
        /// </summary>
        public decimal? StockBalanceBeforeAutomaticOrder { get; set; }
    }
}
