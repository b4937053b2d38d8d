/*
 * Holds a named category with a borttagen flag and collections of butikregister and mallar rows,
 * both started empty.
 */
using System.Collections.Generic;

namespace BRILEVIO.Entities
{
    public partial class butikskategorier
    {
        public butikskategorier()
        {
            this.butikregister = new HashSet<butikregister>();
            this.mallar = new HashSet<mallar>();
        }

        public int id { get; set; }
        public string namn { get; set; }
        /// <summary>
        /// borttagen defaults to false on a new instance, and nothing here filters on it.
        /// </summary>
        public bool borttagen { get; set; }

        public virtual ICollection<butikregister> butikregister { get; set; }
        public virtual ICollection<mallar> mallar { get; set; }
    }
}
