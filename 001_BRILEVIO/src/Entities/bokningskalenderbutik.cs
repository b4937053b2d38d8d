/*
 * Holds one nullable automatiskDatumTid flag for a butikregister row reached through butiksid.
 */
namespace BRILEVIO.Entities
{
    using System;
    
    public partial class bokningskalenderbutik
    {
        public int id { get; set; }
        public int butiksid { get; set; }
        public Nullable<bool> automatiskDatumTid { get; set; }
    
        public virtual butikregister butikregister { get; set; }
    }
}
