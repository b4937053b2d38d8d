using System;

namespace BRILEVIO.Models
{
    /// <summary>
    /// An invoice number of a store that head office does not hold (saknadefakturor), with why.
    /// InvoiceNumber is positive (sales store invoices as negative receipt numbers).
    /// </summary>
    public class MissingInvoice
    {
        public int Id { get; set; }
        public int StoreId { get; set; }
        public int InvoiceNumber { get; set; }
        public DateTime? InvoiceDateTime { get; set; }
        public string Comment { get; set; }
    }
}
