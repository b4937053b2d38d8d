/*
 * Entity row that gives an artiklarregion a required utpris and a nullable inpris for one
 * regionid, with navigations to the artiklarregion and region rows.
 */
namespace BRILEVIO.Entities
{
    using System;
    
    public partial class prislistaartiklarregion
    {
        public int id { get; set; }
        public int artikarregionid { get; set; }
        public Nullable<decimal> inpris { get; set; }
        public decimal utpris { get; set; }
        public int regionid { get; set; }
    
        public virtual artiklarregion artiklarregion { get; set; }
        public virtual region region { get; set; }
    }
}
