/*
 * Holds one kategori for a single butiksid, with its flags and spcs strings, and a kundregister
 * collection that starts empty; kundregister rows link back through their nullable KategoriId.
 */
using System;
using System.Collections.Generic;

namespace BRILEVIO.Entities
{
    public partial class kundkategori
    {
        public kundkategori()
        {
            this.kundregister = new HashSet<kundregister>();
        }

        public int id { get; set; }
        public string kategori { get; set; }
        public string anteckning { get; set; }
        /// <summary>
        /// All five flags are nullable bools, so each can be true, false or unset, and code must
        /// decide how to treat null.
        /// </summary>
        public Nullable<bool> fbolag { get; set; }
        public string spcskod { get; set; }
        public Nullable<bool> kravid { get; set; }
        public Nullable<bool> ejbonus { get; set; }
        public string spcsartikel { get; set; }
        public string spcstextrad { get; set; }
        public Nullable<bool> expavgift { get; set; }
        public string rabattkundnr { get; set; }
        public Nullable<bool> faktinkm { get; set; }
        public int butiksid { get; set; }

        public virtual butikregister butikregister { get; set; }
        public virtual ICollection<kundregister> kundregister { get; set; }
    }
}
