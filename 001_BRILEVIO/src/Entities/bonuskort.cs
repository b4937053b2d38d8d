/*
 * Holds one kortnr string and a decimal poang value for a kundregister row reached through kundid.
 */
namespace BRILEVIO.Entities
{
    public partial class bonuskort
    {
        public int id { get; set; }
        public int kundid { get; set; }
        public string kortnr { get; set; }
        public decimal poang { get; set; }
    
        public virtual kundregister kundregister { get; set; }
    }
}
