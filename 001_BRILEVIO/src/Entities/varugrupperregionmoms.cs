/*
 * Row that pairs a varugruppregionid with a momsid and a RegionId, with navigations to the
 * varugrupperregion, moms and region rows.
 */
namespace BRILEVIO.Entities
{
    public partial class varugrupperregionmoms
    {
        public int id { get; set; }
        public int varugruppregionid { get; set; }
        public int momsid { get; set; }
        public int RegionId { get; set; }
    
        public virtual moms moms { get; set; }
        public virtual region region { get; set; }
        public virtual varugrupperregion varugrupperregion { get; set; }
    }
}
