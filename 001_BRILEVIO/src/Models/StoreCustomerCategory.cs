/*
 * A per-store customer category with discount customer number, handling charge, insurance, bonus,
 * identification and SPCS settings, plus whether bills include VAT.
 */
namespace BRILEVIO.Models
{
    public class StoreCustomerCategory
    {
        public int Id { get; set; }
        public string Category { get; set; }
        public string DiscountCustomerNumber { get; set; }
        public bool HandlingCharge { get; set; }
        public bool InsuranceCompany { get; set; }
        public bool NoBonus { get; set; }
        public string Note { get; set; }
        public bool RequireIdentification { get; set; }
        public string SPCSCode { get; set; }
        public string SPCSArticle { get; set; }
        public string SPCSText { get; set; }
        public bool BillIncludingVAT { get; set; }
        /// <summary>
        /// Owning store; categories are scoped per store, like StoreCustomer.
        /// </summary>
        public int StoreId { get; set; }
    }
}
