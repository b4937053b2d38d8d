/*
 * Join row that links a tillfalligtpris to a butikregister row, with a nullable hamtad DateTime
 * and a nullable wellavexid integer kept for each link.
 */
namespace BRILEVIO.Entities
{
    using System;
    
    public partial class tillfalligtpris_butikregister
    {
        public int id { get; set; }
        public int tillfalligtprisid { get; set; }
        public int butikregisterid { get; set; }
        public Nullable<System.DateTime> hamtad { get; set; }
        public Nullable<int> wellavexid { get; set; }
    
        public virtual butikregister butikregister { get; set; }
        public virtual tillfalligtpris tillfalligtpris { get; set; }
    }
}
