/*
 * Holds a typ string under an id, with three collections of rows that refer to it, each started as
 * an empty HashSet.
 */
using System.Collections.Generic;

namespace BRILEVIO.Entities
{
    public partial class enheter
    {
        public enheter()
        {
            this.artiklarbutik = new HashSet<artiklarbutik>();
            this.artiklarregion = new HashSet<artiklarregion>();
            this.butikleverantorsbestallningrader = new HashSet<butikleverantorsbestallningrader>();
        }

        public int id { get; set; }
        public string typ { get; set; }

        public virtual ICollection<artiklarbutik> artiklarbutik { get; set; }
        public virtual ICollection<artiklarregion> artiklarregion { get; set; }
        /// <summary>
        /// butikleverantorsbestallningrader lines point here through their non-nullable enheterid,
        /// so every such line carries some enheter id.
        /// </summary>
        public virtual ICollection<butikleverantorsbestallningrader> butikleverantorsbestallningrader { get; set; }
    }
}
