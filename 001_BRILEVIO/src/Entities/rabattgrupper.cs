/*
 * Entity row that defines a rule over an antalfran–antaltill count range and a span from datumfran
 * to an optional datumtill. It has several bool flags and an optional rabatt amount, plus a
 * borttagen flag. It links to butikregister rows through rabattgrupper_butikregister, to an
 * optional varugrupperregion, and to artiklarregion rows.
 */
namespace BRILEVIO.Entities
{
    using System;
    using System.Collections.Generic;
    
    public partial class rabattgrupper
    {
        public rabattgrupper()
        {
            this.rabattgrupper_butikregister = new HashSet<rabattgrupper_butikregister>();
            this.artiklarregion = new HashSet<artiklarregion>();
        }
    
        public int id { get; set; }
        public string benamning { get; set; }
        public int antalfran { get; set; }
        public int antaltill { get; set; }
        public bool billigastegratis { get; set; }
        /// <summary>
        /// rabatt, rabatttyp and absolutrabatt are all nullable, so code that reads them must
        /// handle unset values.
        /// </summary>
        public Nullable<decimal> rabatt { get; set; }
        public Nullable<bool> rabatttyp { get; set; }
        public bool endastallaartiklar { get; set; }
        public System.DateTime datumfran { get; set; }
        /// <summary>
        /// A null datumtill leaves the span with no end bound in the data.
        /// </summary>
        public Nullable<System.DateTime> datumtill { get; set; }
        public Nullable<bool> absolutrabatt { get; set; }
        public bool gallervarjeartikel { get; set; }
        /// <summary>
        /// Nullable key matching the optional varugrupperregion navigation.
        /// </summary>
        public Nullable<int> varugrupperregionid { get; set; }
        public bool borttagen { get; set; }
    
        public virtual ICollection<rabattgrupper_butikregister> rabattgrupper_butikregister { get; set; }
        public virtual varugrupperregion varugrupperregion { get; set; }
        public virtual ICollection<artiklarregion> artiklarregion { get; set; }
    }
}
