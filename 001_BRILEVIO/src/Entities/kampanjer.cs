/*
 * Holds a namn with non-nullable datumfran and datumtill and an artiklarregion collection that
 * starts empty; unset dates read DateTime.MinValue.
 */
using System;
using System.Collections.Generic;

namespace BRILEVIO.Entities
{
    public partial class kampanjer
    {
        public kampanjer()
        {
            this.artiklarregion = new HashSet<artiklarregion>();
        }

        public int id { get; set; }
        public string namn { get; set; }
        public System.DateTime datumfran { get; set; }
        public System.DateTime datumtill { get; set; }

        public virtual ICollection<artiklarregion> artiklarregion { get; set; }
    }
}
