/*
 * Holds a category with a set of nullable flags and spcs strings similar to kundkategori, linked
 * to butikregister rows through kundkategorihk_butikregister entries rather than a single
 * butiksid.
 */
using System;
using System.Collections.Generic;

namespace BRILEVIO.Entities
{
    public partial class kundkategorihk
    {
        public kundkategorihk()
        {
            this.kundkategorihk_butikregister = new HashSet<kundkategorihk_butikregister>();
        }

        public int id { get; set; }
        public string namn { get; set; }
        public string anteckning { get; set; }
        /// <summary>
        /// These five flags are nullable bools, so null is a third state beside true and false.
        /// </summary>
        public Nullable<bool> forsakringsbolag { get; set; }
        public Nullable<bool> expeditionsavgift { get; set; }
        public Nullable<bool> ejbonus { get; set; }
        public Nullable<bool> kravid { get; set; }
        public Nullable<bool> fakturerainkmoms { get; set; }
        public string spcskod { get; set; }
        public string spcsartikel { get; set; }
        public string spcstextrad { get; set; }
        public string rabattkundnummer { get; set; }

        public virtual ICollection<kundkategorihk_butikregister> kundkategorihk_butikregister { get; set; }
    }
}
