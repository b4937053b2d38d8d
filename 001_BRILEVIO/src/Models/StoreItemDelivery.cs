using System;

namespace BRILEVIO.Models
{
    /// <summary>
    /// A goods-in line of a store item (artiklarbutikinleverans). PCKassaId is the line's number
    /// in the till.
    /// </summary>
    public class StoreItemDelivery
    {
        public int Id { get; set; }
        public int PCKassaId { get; set; }

        /// <summary>
        /// The same value as PCKassaId, under the name the code also uses for it.
        /// </summary>
        public int WellaVexId
        {
            get { return PCKassaId; }
            set { PCKassaId = value; }
        }

        public DateTime Date { get; set; }
        public decimal Amount { get; set; }
        public decimal BuyPrice { get; set; }
        public string Clerk { get; set; }
        public string Extra1 { get; set; }
        public string Extra2 { get; set; }
        public string Extra3 { get; set; }
    }
}
