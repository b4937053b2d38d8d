/*
 * Middle level between statistikForsaljning and statistikForsaljningArtiklar. It is a row for one
 * varugrupperbutik within a statistikForsaljning, with the same kvitton and decimal figure
 * columns. Its children are the per-artiklarbutik rows and the statistikKvittoReferens rows that
 * hold kvittonr values.
 */
namespace BRILEVIO.Entities
{
    using System.Collections.Generic;
    
    public partial class statistikForsaljningVarugrupper
    {
        public statistikForsaljningVarugrupper()
        {
            // Both child collections start empty, so artikel rows and kvittonr references can be
            // added to a new instance before it is saved.
            this.statistikForsaljningArtiklar = new HashSet<statistikForsaljningArtiklar>();
            this.statistikKvittoReferens = new HashSet<statistikKvittoReferens>();
        }
    
        public int id { get; set; }
        public int statistikForsaljningid { get; set; }
        public int varugrupperbutikid { get; set; }
        /// <summary>
        /// kvitton is an int count stored next to the kvittonr rows in statistikKvittoReferens;
        /// nothing in these classes keeps the two in step.
        /// </summary>
        public int kvitton { get; set; }
        public decimal antal { get; set; }
        public decimal aterkop { get; set; }
        public decimal netto { get; set; }
        public decimal rabatt { get; set; }
        public decimal inpris { get; set; }
        public decimal vinst { get; set; }
        public decimal tg { get; set; }
    
        public virtual statistikForsaljning statistikForsaljning { get; set; }
        public virtual ICollection<statistikForsaljningArtiklar> statistikForsaljningArtiklar { get; set; }
        public virtual varugrupperbutik varugrupperbutik { get; set; }
        public virtual ICollection<statistikKvittoReferens> statistikKvittoReferens { get; set; }
    }
}
