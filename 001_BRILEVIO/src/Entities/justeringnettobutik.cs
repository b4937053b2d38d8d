/*
 * Holds twelve decimal month values for one butikregister and year ar, with one property per month
 * from januari to december.
 */
namespace BRILEVIO.Entities
{
    public partial class justeringnettobutik
    {
        public int id { get; set; }
        public int butikregisterid { get; set; }
        /// <summary>
        /// ar has no range check, and months are read by property name, so code that works with a
        /// month number must map 1 to januari through 12 to december.
        /// </summary>
        public int ar { get; set; }
        public decimal januari { get; set; }
        public decimal februari { get; set; }
        public decimal mars { get; set; }
        public decimal april { get; set; }
        public decimal maj { get; set; }
        public decimal juni { get; set; }
        public decimal juli { get; set; }
        public decimal augusti { get; set; }
        public decimal september { get; set; }
        public decimal oktober { get; set; }
        public decimal november { get; set; }
        public decimal december { get; set; }

        public virtual butikregister butikregister { get; set; }
    }
}
