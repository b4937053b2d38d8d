/*
 * Row that pairs a varugruppkunderid with a momsid, with navigations to the varugrupperbutik and
 * moms rows.
 */
namespace BRILEVIO.Entities
{
    public partial class varugrupperbutikmoms
    {
        public int id { get; set; }
        public int varugruppkunderid { get; set; }
        public int momsid { get; set; }
    
        public virtual moms moms { get; set; }
        public virtual varugrupperbutik varugrupperbutik { get; set; }
    }
}
