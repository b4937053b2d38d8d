/*
 * Pairs one anvandarehk row with one butikregister row through the anvandarid and kundid keys.
 */
namespace BRILEVIO.Entities
{
    public partial class anvandarehkbutik
    {
        public int id { get; set; }
        public int anvandarid { get; set; }
        public int kundid { get; set; }
    
        public virtual anvandarehk anvandarehk { get; set; }
        public virtual butikregister butikregister { get; set; }
    }
}
