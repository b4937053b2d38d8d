/*
 * Holds a benämning and a standard int with a butikregister reference and a
 * lagersaldoartiklarbutik collection that starts empty.
 */
using System.Collections.Generic;

namespace BRILEVIO.Entities
{
    public partial class lagerplatser
    {
        public lagerplatser()
        {
            this.lagersaldoartiklarbutik = new HashSet<lagersaldoartiklarbutik>();
        }

        public int id { get; set; }
        public string benämning { get; set; }
        /// <summary>
        /// The int beside the butikregister reference is named kundregisterid; use that name when
        /// setting the link.
        /// </summary>
        public int kundregisterid { get; set; }
        public int standard { get; set; }

        public virtual butikregister butikregister { get; set; }
        public virtual ICollection<lagersaldoartiklarbutik> lagersaldoartiklarbutik { get; set; }
    }
}
