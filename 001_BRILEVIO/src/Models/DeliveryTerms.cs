namespace BRILEVIO.Models
{
    /// <summary>
    /// A store's delivery terms (leveransvillkor).
    /// </summary>
    public class DeliveryTerms
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }
}
