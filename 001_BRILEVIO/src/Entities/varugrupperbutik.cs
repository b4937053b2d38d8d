/*
 * Entity row keyed by id that carries gruppid, kundid, an int forsaljning, the konto, ikonto,
 * fkonto and spcskonto strings and a nullable vmb. It optionally links to a varugrupperregion. It
 * is the parent of artiklarbutik, artiklarregion, benamningvarugrupperbutik,
 * forsaljningvarugrupper, statistikForsaljningVarugrupper and varugrupperbutikmoms rows, and also
 * has a butikregister navigation.
 */
namespace BRILEVIO.Entities
{
    using System;
    using System.Collections.Generic;
    
    public partial class varugrupperbutik
    {
        public varugrupperbutik()
        {
            // All six collections start empty, so code can add related rows to a new instance
            // without null checks.
            this.artiklarbutik = new HashSet<artiklarbutik>();
            this.artiklarregion = new HashSet<artiklarregion>();
            this.benamningvarugrupperbutik = new HashSet<benamningvarugrupperbutik>();
            this.forsaljningvarugrupper = new HashSet<forsaljningvarugrupper>();
            this.statistikForsaljningVarugrupper = new HashSet<statistikForsaljningVarugrupper>();
            this.varugrupperbutikmoms = new HashSet<varugrupperbutikmoms>();
        }
    
        public int id { get; set; }
        public int gruppid { get; set; }
        public int kundid { get; set; }
        /// <summary>
        /// Required int here, whereas the field of the same name on varugrupperregion is nullable.
        /// </summary>
        public int forsaljning { get; set; }
        /// <summary>
        /// konto, ikonto, fkonto, vmb and spcskonto repeat on varugrupperregion under the same
        /// names.
        /// </summary>
        public string konto { get; set; }
        public string ikonto { get; set; }
        public string fkonto { get; set; }
        public Nullable<int> vmb { get; set; }
        public string spcskonto { get; set; }
        /// <summary>
        /// Nullable key behind the optional varugrupperregion navigation, so a row here can exist
        /// without a varugrupperregion.
        /// </summary>
        public Nullable<int> varugrupperregionid { get; set; }
    
        public virtual ICollection<artiklarbutik> artiklarbutik { get; set; }
        public virtual ICollection<artiklarregion> artiklarregion { get; set; }
        public virtual ICollection<benamningvarugrupperbutik> benamningvarugrupperbutik { get; set; }
        public virtual butikregister butikregister { get; set; }
        public virtual ICollection<forsaljningvarugrupper> forsaljningvarugrupper { get; set; }
        public virtual ICollection<statistikForsaljningVarugrupper> statistikForsaljningVarugrupper { get; set; }
        public virtual ICollection<varugrupperbutikmoms> varugrupperbutikmoms { get; set; }
        public virtual varugrupperregion varugrupperregion { get; set; }
    }
}
