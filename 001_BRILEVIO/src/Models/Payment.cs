using BRILEVIO.Enums;

namespace BRILEVIO.Models
{
    /// <summary>
    /// One payment of a sale (betalningstyp): the amount paid with one method.
    /// </summary>
    public class Payment
    {
        public int Id { get; set; }
        public int SalesId { get; set; }
        public PaymentMethods PaymentMethod { get; set; }
        public decimal Amount { get; set; }
    }
}
