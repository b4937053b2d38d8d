using System.Collections.Generic;

namespace BRILEVIO.Models.Delivery
{
    /// <summary>
    /// A supplier's delivery note for a store (butikleverantorsbestallning): its number, the
    /// chain supplier and the delivered articles.
    /// </summary>
    public class DeliveryNote
    {
        public int Id { get; set; }
        public string DeliveryNumber { get; set; }
        public ChainSupplier ChainSupplier { get; set; }
        public List<Article> Articles { get; set; }
    }
}
