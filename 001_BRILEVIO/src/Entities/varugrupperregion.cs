/*
 * Entity row for a regionid that carries the same konto, ikonto, fkonto, vmb and spcskonto columns
 * as varugrupperbutik, plus a nullable forsaljning and a required int moms. It is referenced by
 * artiklarregion, rabattgrupper, varugrupperbutik, varugrupperregionmoms,
 * BenamningVarugrupperRegion and butikleverantorsbestallningrader rows.
 */
namespace BRILEVIO.Entities
{
    using System;
    using System.Collections.Generic;
    
    public partial class varugrupperregion
    {
        public varugrupperregion()
        {
            this.artiklarregion = new HashSet<artiklarregion>();
            this.BenamningVarugrupperRegion = new HashSet<BenamningVarugrupperRegion>();
            this.butikleverantorsbestallningrader = new HashSet<butikleverantorsbestallningrader>();
            this.rabattgrupper = new HashSet<rabattgrupper>();
            this.varugrupperbutik = new HashSet<varugrupperbutik>();
            this.varugrupperregionmoms = new HashSet<varugrupperregionmoms>();
            this.mallar = new HashSet<mallar>();
            // region, mallar and varugruppskategorier are collections on both sides of the link,
            // which makes them many-to-many; like the rest, they start empty.
            this.region = new HashSet<region>();
            this.varugruppskategorier = new HashSet<varugruppskategorier>();
        }
    
        public int id { get; set; }
        /// <summary>
        /// A plain key, separate from the region collection, which holds a set of region rows
        /// rather than one.
        /// </summary>
        public int regionid { get; set; }
        public string konto { get; set; }
        public string ikonto { get; set; }
        public string fkonto { get; set; }
        public Nullable<int> vmb { get; set; }
        public string spcskonto { get; set; }
        /// <summary>
        /// Nullable here, though varugrupperbutik.forsaljning is a required int, so assigning one
        /// to the other needs a null check or default.
        /// </summary>
        public Nullable<int> forsaljning { get; set; }
        /// <summary>
        /// A required int, not a navigation; the moms navigations go through varugrupperregionmoms.
        /// </summary>
        public int moms { get; set; }
    
        public virtual ICollection<artiklarregion> artiklarregion { get; set; }
        public virtual ICollection<BenamningVarugrupperRegion> BenamningVarugrupperRegion { get; set; }
        public virtual ICollection<butikleverantorsbestallningrader> butikleverantorsbestallningrader { get; set; }
        public virtual ICollection<rabattgrupper> rabattgrupper { get; set; }
        public virtual ICollection<varugrupperbutik> varugrupperbutik { get; set; }
        public virtual ICollection<varugrupperregionmoms> varugrupperregionmoms { get; set; }
        public virtual ICollection<mallar> mallar { get; set; }
        public virtual ICollection<region> region { get; set; }
        public virtual ICollection<varugruppskategorier> varugruppskategorier { get; set; }
    }
}
