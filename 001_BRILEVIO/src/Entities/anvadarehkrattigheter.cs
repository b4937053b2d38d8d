/*
 * Pairs one anvandarehk row with one moduler row through the anvandarid and modulid keys.
 */
namespace BRILEVIO.Entities
{
    public partial class anvadarehkrattigheter
    {
        public int id { get; set; }
        public int anvandarid { get; set; }
        public int modulid { get; set; }
    
        public virtual anvandarehk anvandarehk { get; set; }
        public virtual moduler moduler { get; set; }
    }
}
