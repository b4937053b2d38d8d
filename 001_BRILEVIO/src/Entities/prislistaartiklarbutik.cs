namespace BRILEVIO.Entities
{
    using System;
    
    public partial class prislistaartiklarbutik
    {
        public int id { get; set; }
        public int landid { get; set; }
        public int artiklarkunderid { get; set; }
        /// <summary>
        /// inpris is nullable, so a store price row may carry a sales price without any purchase
        /// price.
        /// </summary>
        public Nullable<decimal> inpris { get; set; }
        public decimal utpris { get; set; }
        /// <summary>
        /// 0 marks the store's own price row (the one read as the item's default price).
        /// </summary>
        public int faststallare { get; set; }
    
        public virtual artiklarbutik artiklarbutik { get; set; }
        public virtual land land { get; set; }
    }
}
