/*
 * Transfer model for a chain-wide customer category: its flags for insurance company, handling
 * charge, bonus, identification and VAT on bills, plus the SPCS code, item, text and a discount
 * customer number.
 */
namespace BRILEVIO.Models
{
    /// <summary>
    /// A chain-wide customer category (kundkategorihk).
    /// </summary>
    public class ChainCustomerCategory
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Note { get; set; }
        public bool InsuranceCompany { get; set; }
        public bool HandlingCharge { get; set; }
        public bool NoBonus { get; set; }
        public bool RequireIdentification { get; set; }
        public bool BillIncludingVat { get; set; }
        public string SPCSCode { get; set; }
        public string SPCSItem { get; set; }
        public string SPCSText { get; set; }
        public string DiscountCustomerNumber { get; set; }
    }
}
