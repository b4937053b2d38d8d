/*
 * Holds one bokningskalendertjanster row for a butikregister, with a namn, decimal pris, int tid
 * and beskrivning, and three collections for bokningskalenderbokningar, bokningskalenderresurser
 * and bokningskalendertaggar.
 */
namespace BRILEVIO.Entities
{
    using System.Collections.Generic;
    
    public partial class bokningskalendertjanster
    {
        public bokningskalendertjanster()
        {
            // Each of these three types holds its own bokningskalendertjanster collection back, so
            // both ends of every link are sets.
            this.bokningskalenderbokningar = new HashSet<bokningskalenderbokningar>();
            this.bokningskalenderresurser = new HashSet<bokningskalenderresurser>();
            this.bokningskalendertaggar = new HashSet<bokningskalendertaggar>();
        }
    
        public int id { get; set; }
        public int butiksid { get; set; }
        public string namn { get; set; }
        public decimal pris { get; set; }
        public int tid { get; set; }
        public string beskrivning { get; set; }
    
        public virtual butikregister butikregister { get; set; }
        public virtual ICollection<bokningskalenderbokningar> bokningskalenderbokningar { get; set; }
        public virtual ICollection<bokningskalenderresurser> bokningskalenderresurser { get; set; }
        public virtual ICollection<bokningskalendertaggar> bokningskalendertaggar { get; set; }
    }
}
