/*
 * Join row that links one prisfilerjobb to one butikregister row through their id keys, with
 * navigations to both ends.
 */
namespace BRILEVIO.Entities
{
    public partial class prisfilerjobb_butikregister
    {
        public int id { get; set; }
        public int prisfilerjobbid { get; set; }
        public int butikregisterid { get; set; }
    
        public virtual butikregister butikregister { get; set; }
        public virtual prisfilerjobb prisfilerjobb { get; set; }
    }
}
