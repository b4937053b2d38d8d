/*
 * Holds one line of a butikleverantorsbestallning: article strings, nullable inpris, utpris and
 * antal, four int ids with matching references, and a collection of
 * butikleverantorsbestallningraderunik entries that starts empty.
 */
using System;
using System.Collections.Generic;

namespace BRILEVIO.Entities
{
    public partial class butikleverantorsbestallningrader
    {
        public butikleverantorsbestallningrader()
        {
            this.butikleverantorsbestallningraderunik = new HashSet<butikleverantorsbestallningraderunik>();
        }

        public int id { get; set; }
        /// <summary>
        /// These four ids are non-nullable ints, so none can be null; unset, each reads 0.
        /// </summary>
        public int butikleverantorsbestallningid { get; set; }
        public int varugrupperregionid { get; set; }
        public int leverantorerregionid { get; set; }
        public int enheterid { get; set; }
        public string artikelnummer { get; set; }
        public string benamning { get; set; }
        /// <summary>
        /// Any of inpris, utpris and antal may be null, so arithmetic on them needs a null check or
        /// a default first.
        /// </summary>
        public Nullable<decimal> inpris { get; set; }
        public Nullable<decimal> utpris { get; set; }
        public string streckkod { get; set; }
        public Nullable<decimal> antal { get; set; }

        public virtual butikleverantorsbestallning butikleverantorsbestallning { get; set; }
        public virtual enheter enheter { get; set; }
        public virtual leverantorerregion leverantorerregion { get; set; }
        public virtual varugrupperregion varugrupperregion { get; set; }
        public virtual ICollection<butikleverantorsbestallningraderunik> butikleverantorsbestallningraderunik { get; set; }
    }
}
