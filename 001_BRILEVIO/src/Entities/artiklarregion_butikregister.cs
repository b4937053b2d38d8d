/*
 * Pairs one artiklarregion row with one butikregister row and carries two nullable times,
 * schemalagd and hamtad, each holding no value until it has been set.
 */
namespace BRILEVIO.Entities
{
    using System;
    
    public partial class artiklarregion_butikregister
    {
        public int id { get; set; }
        public int artiklarregionid { get; set; }
        public int butikregisterid { get; set; }
        public Nullable<System.DateTime> schemalagd { get; set; }
        public Nullable<System.DateTime> hamtad { get; set; }
    
        public virtual artiklarregion artiklarregion { get; set; }
        public virtual butikregister butikregister { get; set; }
    }
}
