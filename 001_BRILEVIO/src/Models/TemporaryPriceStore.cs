using System;

namespace BRILEVIO.Models
{    
    public class TemporaryPriceStore
    {
        /// <summary>
        /// Links a temporary price to one store.
        /// </summary>
        public int Id { get; set; }
        public int TemporaryPriceId { get; set; }
        public int StoreId { get; set; }
        /// <summary>
        /// No value means no fetch time has been recorded.
        /// </summary>
        public DateTime? Fetched { get; set; }
        public int? WellaVexId { get; set; }
        /// <summary>
        /// The till's id of the price: WellaVexId under the name the till side uses.
        /// </summary>
        public int? PcKassaId { get { return WellaVexId; } set { WellaVexId = value; } }
    }
}
