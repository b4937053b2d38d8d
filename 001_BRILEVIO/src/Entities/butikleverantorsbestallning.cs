/*
 * Holds one header with a leveransnummer and two timestamps, and owns a collection of
 * butikleverantorsbestallningrader rows.
 */
using System;
using System.Collections.Generic;

namespace BRILEVIO.Entities
{
    public partial class butikleverantorsbestallning
    {
        public butikleverantorsbestallning()
        {
            // Starting with an empty HashSet lets rows be added to a new header without a null
            // check.
            this.butikleverantorsbestallningrader = new HashSet<butikleverantorsbestallningrader>();
        }

        public int id { get; set; }
        public int butiksid { get; set; }
        public string leveransnummer { get; set; }
        /// <summary>
        /// hamtadtid may be null; skapadtid cannot, so an unset skapadtid reads DateTime.MinValue.
        /// </summary>
        public Nullable<System.DateTime> hamtadtid { get; set; }
        public System.DateTime skapadtid { get; set; }

        public virtual butikregister butikregister { get; set; }
        public virtual ICollection<butikleverantorsbestallningrader> butikleverantorsbestallningrader { get; set; }
    }
}
