using System.Collections.Generic;

namespace BRILEVIO.Models.Delivery
{
    /// <summary>
    /// A row of a delivery note (butikleverantorsbestallningrader). Department is the chain
    /// department's name; UniqueInfos identify each delivered unit (bikes). DeliveryNote points
    /// back to the note and is left null in what the service answers.
    /// </summary>
    public class Article
    {
        public int Id { get; set; }
        public string ArticleNumber { get; set; }
        public string EanCode { get; set; }
        public string Description { get; set; }
        public string Department { get; set; }
        public decimal Quantity { get; set; }
        public decimal CustomerPrice { get; set; }
        public decimal? ResellerPrice { get; set; }
        public List<UniqueInfo> UniqueInfos { get; set; }
        public DeliveryNote DeliveryNote { get; set; }
    }
}
