/*
 * Entity row that gives an artiklarregion a pris for a span from datumfran to an optional
 * datumtill. It has an optional tidfran–tidtill TimeSpan window, seven bool flags from mandag
 * through sondag, a textrad and a borttagen flag. It links to butikregister rows through
 * tillfalligtpris_butikregister.
 */
namespace BRILEVIO.Entities
{
    using System;
    using System.Collections.Generic;
    
    public partial class tillfalligtpris
    {
        public tillfalligtpris()
        {
            this.tillfalligtpris_butikregister = new HashSet<tillfalligtpris_butikregister>();
        }
    
        public int id { get; set; }
        public int artiklarregionid { get; set; }
        public System.DateTime datumfran { get; set; }
        public Nullable<System.DateTime> datumtill { get; set; }
        /// <summary>
        /// Both TimeSpan bounds are nullable, so either end of the window may be unset on its own.
        /// </summary>
        public Nullable<System.TimeSpan> tidfran { get; set; }
        public Nullable<System.TimeSpan> tidtill { get; set; }
        public decimal pris { get; set; }
        public string textrad { get; set; }
        public bool mandag { get; set; }
        public bool tisdag { get; set; }
        public bool onsdag { get; set; }
        public bool torsdag { get; set; }
        public bool fredag { get; set; }
        public bool lordag { get; set; }
        public bool sondag { get; set; }
        public bool borttagen { get; set; }
    
        public virtual artiklarregion artiklarregion { get; set; }
        public virtual ICollection<tillfalligtpris_butikregister> tillfalligtpris_butikregister { get; set; }
    }
}
