/*
 * Holds one tagg string for a butikregister row with a nullable sorteringsordning, linked to many
 * bokningskalendertjanster rows, which each hold a collection of tags in turn.
 */
namespace BRILEVIO.Entities
{
    using System;
    using System.Collections.Generic;
    
    public partial class bokningskalendertaggar
    {
        public bokningskalendertaggar()
        {
            this.bokningskalendertjanster = new HashSet<bokningskalendertjanster>();
        }
    
        public int id { get; set; }
        public int butiksid { get; set; }
        public string tagg { get; set; }
        public Nullable<int> sorteringsordning { get; set; }
    
        public virtual butikregister butikregister { get; set; }
        public virtual ICollection<bokningskalendertjanster> bokningskalendertjanster { get; set; }
    }
}
