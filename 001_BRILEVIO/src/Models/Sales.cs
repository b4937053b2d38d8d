/*
 * One sale receipt for a store: when it was sold and registered at the till, which clerk and
 * terminal rang it up, its department lines, customer and payments.
 */
using System.Collections.Generic;

namespace BRILEVIO.Models
{
    using System;

    public class Sales
    {
        public int Id { get; set; }
        public List<SalesDepartment> SalesDepartments { get; set; }
        public int StoreId { get; set; }
        public DateTime SalesDate { get; set; }
        public DateTime CashRegisterDate { get; set; }
        public string Clerk { get; set; }
        public string TerminalId { get; set; }
        public int ReceiptNumber { get; set; }
        public StoreCustomer StoreCustomer { get; set; }
        public List<Payment> Payments { get; set; }
    }
}
