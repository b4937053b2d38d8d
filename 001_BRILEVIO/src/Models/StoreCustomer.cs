/*
 * A customer record held per store, covering contact and delivery addresses, credit settings,
 * bonus card and points, and invoicing and delivery-order display choices.
 */
namespace BRILEVIO.Models
{
    public class StoreCustomer
    {
        public int Id { get; set; }
        /// <summary>
        /// Ties the customer to one store by id.
        /// </summary>
        public int StoreId { get; set; }
        /// <summary>
        /// Kept as a string, so leading zeros and letters in customer numbers are preserved.
        /// </summary>
        public string CustomerNumber { get; set; }
        public DeliveryMethod DeliveryMethod { get; set; }
        public DeliveryTerms DeliveryTerms { get; set; }
        public PaymentTerms PaymentTerms { get; set; }
        /// <summary>
        /// Named CustomerCategory here although its type is StoreCustomerCategory, which carries
        /// its own StoreId.
        /// </summary>
        public StoreCustomerCategory CustomerCategory { get; set; }
        public string OrgNumber { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Address { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string DeliveryAddress { get; set; }
        public string DeliveryPostNumber { get; set; }
        public string DeliveryCity { get; set; }
        public string Telephone { get; set; }
        public string Fax { get; set; }
        public string CellPhone { get; set; }
        public string Reference { get; set; }
        /// <summary>
        /// CreditOk is stored separately from the limit, so the two are set independently.
        /// </summary>
        public decimal Creditlimit { get; set; }
        public bool CreditOk { get; set; }
        public string Company { get; set; }        
        public string Email { get; set; }
        public bool Newsletter { get; set; }

        public BonusCard BonusCard { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// Points and Saldo are ints, so they hold whole numbers only.
        /// </summary>
        public int Points { get; set; }
        public int Saldo { get; set; }
        public bool SummaryInvoicing { get; set; }
        public bool ShowPriceOnDeliveryOrder { get; set; }
        public bool ShowDiscountOnDeliveryOrder { get; set; }
    }
}
