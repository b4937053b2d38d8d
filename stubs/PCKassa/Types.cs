// STAND-IN: the POS program's API types (PCKassaAPI), not part of this code base; see PCKassaAPI.cs.
using System;
using System.Collections.Generic;

namespace PCKassaAPI
{
    public enum DbConnectionType { CLIENT, Database, Local }

    public enum LicenseType { Unlicensed, Sharp }

    public enum Unit { ST, KG, L, M, CM, CYKEL, G, HG, XST, CL, DL, TIMME, M2, M3, VAPEN, SERIENUMMER }

    public class PCKassaAPIException : Exception
    {
        public PCKassaAPIException(string message) : base(message) { }
    }

    /// <summary>vargrupp</summary>
    public class Department
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string IncomeAccount { get; set; }
        public string VatAccount { get; set; }
        /// <summary>Percent, e.g. 25.</summary>
        public int Vat { get; set; }
        public bool IsArchived { get; set; }
    }

    /// <summary>levreg</summary>
    public class Supplier
    {
        public int Id { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string PostNumber { get; set; }
        public string City { get; set; }
        public string Contact { get; set; }
        public string Telephone { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string Note { get; set; }
        public string OrgNumber { get; set; }
        /// <summary>Currency name as the till writes it, e.g. "Svenska Kr".</summary>
        public string Currency { get; set; }
    }

    public class AlternateBarcode
    {
        public string Barcode { get; set; }
    }

    /// <summary>konfektyr (+ KonfektyrExtra, AlternativStreckkod)</summary>
    public class Item
    {
        public int Id { get; set; }
        public string ItemNumber { get; set; }
        public string Barcode { get; set; }
        public string CatalogueNumber { get; set; }
        public string Description { get; set; }
        public string DetailedDescription { get; set; }
        public string StaffInfo { get; set; }
        public string Extra1 { get; set; }
        public string Extra2 { get; set; }
        public string Extra3 { get; set; }
        public string Extra4 { get; set; }
        public string Extra5 { get; set; }
        public string Extra6 { get; set; }
        public string Extra7 { get; set; }
        public string Extra8 { get; set; }
        public string Extra9 { get; set; }
        public decimal BuyPrice { get; set; }
        public decimal SellPrice { get; set; }
        public decimal PercentDiscount { get; set; }
        public decimal StorageAmount { get; set; }
        public DateTime StorageDate { get; set; }
        public bool WebItem { get; set; }
        public Department Department { get; set; }
        public Supplier Supplier { get; set; }
        public Unit Unit { get; set; }
        public List<AlternateBarcode> AlternateBarcodes { get; set; }
    }

    /// <summary>KundKategori</summary>
    public class CustomerCategory
    {
        public int Id { get; set; }
        public string Category { get; set; }
        public string DiscountCustomerNumber { get; set; }
        public string Note { get; set; }
        public string SPCSCode { get; set; }
        public bool HandlingCharge { get; set; }
        public bool InsuranceCompany { get; set; }
        public bool NoBonus { get; set; }
        public bool RequireIdentification { get; set; }
    }

    /// <summary>TillfalligtPris</summary>
    public class TemporaryPrice
    {
        public int Id { get; set; }
        public Item Item { get; set; }
        public CustomerCategory CustomerCategory { get; set; }
        public DateTime DateAndTimeFrom { get; set; }
        public DateTime DateAndTimeTo { get; set; }
        public string Description { get; set; }
        public decimal SellPrice { get; set; }
        public bool Monday { get; set; }
        public bool Tuesday { get; set; }
        public bool Wednesday { get; set; }
        public bool Thursday { get; set; }
        public bool Friday { get; set; }
        public bool Saturday { get; set; }
        public bool Sunday { get; set; }
    }

    /// <summary>Anvandare</summary>
    public class User
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        public string FullName { get; set; }
        public string Password { get; set; }
        public string PersonalCard { get; set; }
        public string Signature { get; set; }
        public string Email { get; set; }
    }

    /// <summary>LevBest</summary>
    public class SupplierOrder
    {
        public DateTime Orderdate { get; set; }
        public string Note { get; set; }
        public bool IsPayed { get; set; }
        public List<SupplierOrderRow> SupplierOrderRows { get; set; }
    }

    /// <summary>LevBestRad</summary>
    public class SupplierOrderRow
    {
        public Item Item { get; set; }
        public decimal Quantity { get; set; }
        public string Discount { get; set; }
        public bool IsComment { get; set; }
        public DateTime AddedDateAndTime { get; set; }
        public List<SupplierOrderRowUnique> SupplierOrderRowsUnique { get; set; }
    }

    /// <summary>LevBestRadUnik</summary>
    public class SupplierOrderRowUnique
    {
        public string Make { get; set; }
        public string Model { get; set; }
        public string Type { get; set; }
        public string Color { get; set; }
        public string FrameNumber { get; set; }
        public string KeyNumber { get; set; }
        public string KeyTag { get; set; }
        public string InsuranceNumber { get; set; }
    }
}
