/*
 * Holds one artiklarbutik row: integer keys, streckkod, artikelnr and katalognr strings, twelve
 * frifalt text fields, three single references and seven collections of dependent rows. The
 * integer enhet and varugrupp and the nullable levid sit beside the enheter, varugrupperbutik and
 * leverantorerbutik references.
 */
namespace BRILEVIO.Entities
{
    using System;
    using System.Collections.Generic;
    
    public partial class artiklarbutik
    {
        public artiklarbutik()
        {
            // All seven collections start as empty sets, not null, so code can add or count
            // dependent rows on a new object without a null check.
            this.artiklarbutikalternativastreckkoder = new HashSet<artiklarbutikalternativastreckkoder>();
            this.artiklarbutikinleverans = new HashSet<artiklarbutikinleverans>();
            this.forsaljningartiklar = new HashSet<forsaljningartiklar>();
            this.lagersaldoartiklarbutik = new HashSet<lagersaldoartiklarbutik>();
            this.prislistaartiklarbutik = new HashSet<prislistaartiklarbutik>();
            this.varubeskrivningartiklarbutik = new HashSet<varubeskrivningartiklarbutik>();
            this.statistikForsaljningArtiklar = new HashSet<statistikForsaljningArtiklar>();
        }
    
        public int id { get; set; }
        public int varukod { get; set; }
        public int varugrupp { get; set; }
        public string streckkod { get; set; }
        /// <summary>
        /// Nullable int, so a row can exist with no levid value; code reading it must check
        /// HasValue before using the number.
        /// </summary>
        public Nullable<int> levid { get; set; }
        public string artikelnr { get; set; }
        public string katalognr { get; set; }
        /// <summary>
        /// The frifalt fields are numbered 1 to 12 but declared out of order: 1 to 4 here and 5 to
        /// 12 after borttagen.
        /// </summary>
        public string frifalt1 { get; set; }
        public string frifalt2 { get; set; }
        public string frifalt3 { get; set; }
        public string frifalt4 { get; set; }
        public int enhet { get; set; }
        /// <summary>
        /// borttagen is an int here, while bokningskalenderbokningar declares its borttagen as bool
        /// and bokningskalenderresurser as a nullable bool.
        /// </summary>
        public int borttagen { get; set; }
        public string frifalt5 { get; set; }
        public string frifalt6 { get; set; }
        public string frifalt7 { get; set; }
        public string frifalt8 { get; set; }
        public string frifalt9 { get; set; }
        public string frifalt10 { get; set; }
        public string frifalt11 { get; set; }
        public string frifalt12 { get; set; }
    
        public virtual ICollection<artiklarbutikalternativastreckkoder> artiklarbutikalternativastreckkoder { get; set; }
        public virtual leverantorerbutik leverantorerbutik { get; set; }
        public virtual ICollection<artiklarbutikinleverans> artiklarbutikinleverans { get; set; }
        public virtual enheter enheter { get; set; }
        public virtual varugrupperbutik varugrupperbutik { get; set; }
        public virtual ICollection<forsaljningartiklar> forsaljningartiklar { get; set; }
        public virtual ICollection<lagersaldoartiklarbutik> lagersaldoartiklarbutik { get; set; }
        public virtual ICollection<prislistaartiklarbutik> prislistaartiklarbutik { get; set; }
        public virtual ICollection<varubeskrivningartiklarbutik> varubeskrivningartiklarbutik { get; set; }
        public virtual ICollection<statistikForsaljningArtiklar> statistikForsaljningArtiklar { get; set; }
    }
}
