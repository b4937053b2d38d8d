/*
 * Holds one betalningsvillkor belonging to a butikregister row through butiksid, with a kod, a
 * namn, an int dagar and the kundregister rows that use it.
 */
namespace BRILEVIO.Entities
{
    using System.Collections.Generic;
    
    public partial class betalningsvillkor
    {
        public betalningsvillkor()
        {
            this.kundregister = new HashSet<kundregister>();
        }
    
        public int id { get; set; }
        public int butiksid { get; set; }
        public string kod { get; set; }
        public string namn { get; set; }
        public int dagar { get; set; }
    
        public virtual butikregister butikregister { get; set; }
        public virtual ICollection<kundregister> kundregister { get; set; }
    }
}
