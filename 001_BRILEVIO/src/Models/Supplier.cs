/*
 * A supplier record with supplier and customer numbers, an optional StoreID, contact details,
 * currency id and automatic ordering settings, plus a method that builds a copy of it.
 */
namespace BRILEVIO.Models
{
    public class Supplier
    {
        public int ID { get; set; }
        public int OldID { get; set; }
        public string SupplierNo { get; set; }
        public string CustomerNo { get; set; }
        public string OrgNumber { get; set; }
        /// <summary>
        /// Nullable, so a supplier can exist with no store set.
        /// </summary>
        public int? StoreID { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string Contact { get; set; }
        public string Note { get; set; }
        public int CurrencyId { get; set; }
        /// <summary>
        /// The last three settings are nullable, so an unset value stays distinct from 0 or false.
        /// </summary>
        public int? AntiTheftRegistration { get; set; }
        public bool? UseAutomaticOrder { get; set; }
        public decimal? StockBalanceBeforeAutomaticOrder { get; set; }

        /// <summary>
        /// Builds a new Supplier and copies each property into it except OldID, which the new
        /// object leaves at its default 0; string and nullable values are assigned directly, so the
        /// copy holds the same values as the source at the time of the call.
        /// </summary>
        internal Supplier CopySupplier( )
        {
            return new Supplier
               {
                   ID = ID,
                   SupplierNo = SupplierNo,
                   CustomerNo = CustomerNo,
                   OrgNumber = OrgNumber,
                   StoreID = StoreID,
                   Name = Name,
                   Address = Address,
                   Address1 = Address1,
                   Address2 = Address2,
                   Phone = Phone,
                   Fax = Fax,
                   Email = Email,
                   PostalCode = PostalCode,
                   City = City,
                   Contact = Contact,
                   Note = Note,
                   CurrencyId = CurrencyId,
                   AntiTheftRegistration = AntiTheftRegistration,
                   UseAutomaticOrder = UseAutomaticOrder,
                   StockBalanceBeforeAutomaticOrder = StockBalanceBeforeAutomaticOrder
               };
        }
    }
}
