/*
 * Entity row that holds one set of figures for a butikregister row, a region and a kassadatum: an
 * int kvitton plus decimal antal, aterkop, netto, rabatt, inpris, vinst and tg. Its
 * statistikForsaljningVarugrupper children repeat the same figure columns for each
 * varugrupperbutik, and their own children repeat them again.
 */
namespace BRILEVIO.Entities
{
    using System;
    using System.Collections.Generic;
    
    public partial class statistikForsaljning
    {
        public statistikForsaljning()
        {
            // Starts empty, so child rows can be attached to a new instance before it is saved.
            this.statistikForsaljningVarugrupper = new HashSet<statistikForsaljningVarugrupper>();
        }
    
        public int id { get; set; }
        public int kvitton { get; set; }
        public decimal antal { get; set; }
        public decimal aterkop { get; set; }
        public decimal netto { get; set; }
        public decimal rabatt { get; set; }
        public decimal inpris { get; set; }
        public decimal vinst { get; set; }
        public decimal tg { get; set; }
        public System.DateTime kassadatum { get; set; }
        public int butikregisterid { get; set; }
        public int regionid { get; set; }
    
        public virtual butikregister butikregister { get; set; }
        public virtual region region { get; set; }
        public virtual ICollection<statistikForsaljningVarugrupper> statistikForsaljningVarugrupper { get; set; }
    }
}
