/*
 * Holds one artiklarregion row that shares many fields with artiklarbutik: streckkod, artikelnr,
 * katalognr, enhet, borttagen and twelve frifalt strings, plus a decimal lagersaldo kept on the
 * row itself. It has six single references and eight collections, covering
 * ArtikarRegionAlternativaStreckkoder, artiklarregion_butikregister,
 * artiklarregionuppdateringsschema, prislista and varubeskrivning rows, tillfalligtpris, kampanjer
 * and rabattgrupper.
 */
namespace BRILEVIO.Entities
{
    using System;
    using System.Collections.Generic;
    
    public partial class artiklarregion
    {
        public artiklarregion()
        {
            // All eight collections start as empty sets, not null, so a new object can take
            // dependent rows at once without a null check.
            this.ArtikarRegionAlternativaStreckkoder = new HashSet<ArtikarRegionAlternativaStreckkoder>();
            this.artiklarregion_butikregister = new HashSet<artiklarregion_butikregister>();
            this.artiklarregionuppdateringsschema = new HashSet<artiklarregionuppdateringsschema>();
            this.prislistaartiklarregion = new HashSet<prislistaartiklarregion>();
            this.varubeskrivningartiklarregion = new HashSet<varubeskrivningartiklarregion>();
            this.tillfalligtpris = new HashSet<tillfalligtpris>();
            this.kampanjer = new HashSet<kampanjer>();
            this.rabattgrupper = new HashSet<rabattgrupper>();
        }
    
        public int id { get; set; }
        public int varugrupperregionid { get; set; }
        /// <summary>
        /// varugrupperregionid is a required int, while this varugrupperbutikid is nullable, so a
        /// row always has a region group key but may have no butik group key.
        /// </summary>
        public Nullable<int> varugrupperbutikid { get; set; }
        public string streckkod { get; set; }
        /// <summary>
        /// A single decimal on the row, whereas artiklarbutik keeps its stock in a separate
        /// lagersaldoartiklarbutik collection.
        /// </summary>
        public decimal lagersaldo { get; set; }
        public Nullable<int> levid { get; set; }
        public string artikelnr { get; set; }
        public string katalognr { get; set; }
        /// <summary>
        /// As in artiklarbutik, frifalt1 to frifalt4 come here and frifalt5 to frifalt12 follow
        /// enhet and borttagen.
        /// </summary>
        public string frifalt1 { get; set; }
        public string frifalt2 { get; set; }
        public string frifalt3 { get; set; }
        public string frifalt4 { get; set; }
        public int enhet { get; set; }
        public int borttagen { get; set; }
        public string frifalt5 { get; set; }
        public string frifalt6 { get; set; }
        public string frifalt7 { get; set; }
        public string frifalt8 { get; set; }
        public string frifalt9 { get; set; }
        public string frifalt10 { get; set; }
        public string frifalt11 { get; set; }
        public string frifalt12 { get; set; }
        /// <summary>
        /// Both source keys are nullable, so a row may come from a b24pricat, an importkalla, both
        /// or neither, and each must be checked for a value before use.
        /// </summary>
        public Nullable<int> b24pricatid { get; set; }
        public Nullable<int> importkallaid { get; set; }
    
        public virtual ICollection<ArtikarRegionAlternativaStreckkoder> ArtikarRegionAlternativaStreckkoder { get; set; }
        public virtual b24pricat b24pricat { get; set; }
        public virtual varugrupperbutik varugrupperbutik { get; set; }
        public virtual enheter enheter { get; set; }
        public virtual leverantorerregion leverantorerregion { get; set; }
        public virtual varugrupperregion varugrupperregion { get; set; }
        public virtual importkalla importkalla { get; set; }
        public virtual ICollection<artiklarregion_butikregister> artiklarregion_butikregister { get; set; }
        public virtual ICollection<artiklarregionuppdateringsschema> artiklarregionuppdateringsschema { get; set; }
        public virtual ICollection<prislistaartiklarregion> prislistaartiklarregion { get; set; }
        public virtual ICollection<varubeskrivningartiklarregion> varubeskrivningartiklarregion { get; set; }
        public virtual ICollection<tillfalligtpris> tillfalligtpris { get; set; }
        public virtual ICollection<kampanjer> kampanjer { get; set; }
        public virtual ICollection<rabattgrupper> rabattgrupper { get; set; }
    }
}
