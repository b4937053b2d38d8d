namespace BRILEVIO.Models
{
    /// <summary>
    /// A store's delivery method (leveranssatt).
    /// </summary>
    public class DeliveryMethod
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }
}
