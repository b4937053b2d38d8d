/*
 * Holds one row with butiksid, two dates, sign, terminalid, kvittonr and an optional kundid, along
 * with betalningstyp and forsaljningvarugrupper collections that start empty.
 */
using System;
using System.Collections.Generic;

namespace BRILEVIO.Entities
{
    public partial class forsaljning
    {
        public forsaljning()
        {
            this.betalningstyp = new HashSet<betalningstyp>();
            this.forsaljningvarugrupper = new HashSet<forsaljningvarugrupper>();
        }

        public int id { get; set; }
        public int butiksid { get; set; }
        /// <summary>
        /// salddatum and kassadatum are separate non-nullable dates, and nothing here makes them
        /// match; unset, either reads DateTime.MinValue.
        /// </summary>
        public System.DateTime salddatum { get; set; }
        public System.DateTime kassadatum { get; set; }
        public string sign { get; set; }
        public string terminalid { get; set; }
        public int kvittonr { get; set; }
        /// <summary>
        /// kundid is nullable, so a row may have no kundregister link, and code that reads
        /// kundregister must allow for null.
        /// </summary>
        public Nullable<int> kundid { get; set; }
        public Nullable<System.DateTime> inkommen { get; set; }

        public virtual anvandare anvandare { get; set; }
        public virtual ICollection<betalningstyp> betalningstyp { get; set; }
        public virtual butikregister butikregister { get; set; }
        public virtual ICollection<forsaljningvarugrupper> forsaljningvarugrupper { get; set; }
        public virtual kundregister kundregister { get; set; }
    }
}
