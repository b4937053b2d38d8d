namespace BRILEVIO.Models
{
    /// <summary>
    /// A store's payment terms (betalningsvillkor); Days is the time to pay.
    /// </summary>
    public class PaymentTerms
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int Days { get; set; }
    }
}
