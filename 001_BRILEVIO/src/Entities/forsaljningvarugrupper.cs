/*
 * Holds one group line of a forsaljning with decimal nettobelopp, momsbelopp, rabatt and antal,
 * and a forsaljningartiklar collection that starts empty.
 */
using System;
using System.Collections.Generic;

namespace BRILEVIO.Entities
{
    public partial class forsaljningvarugrupper
    {
        public forsaljningvarugrupper()
        {
            this.forsaljningartiklar = new HashSet<forsaljningartiklar>();
        }

        public int id { get; set; }
        public int forsaljningid { get; set; }
        public int varugruppid { get; set; }
        public int artikelid { get; set; }
        public decimal nettobelopp { get; set; }
        public decimal momsbelopp { get; set; }
        public decimal rabatt { get; set; }
        public decimal antal { get; set; }
        /// <summary>
        /// inpris is the only nullable amount; the other four read 0 when unset, while inpris reads
        /// null and needs a check before use.
        /// </summary>
        public Nullable<decimal> inpris { get; set; }

        public virtual forsaljning forsaljning { get; set; }
        public virtual ICollection<forsaljningartiklar> forsaljningartiklar { get; set; }
        public virtual varugrupperbutik varugrupperbutik { get; set; }
    }
}
