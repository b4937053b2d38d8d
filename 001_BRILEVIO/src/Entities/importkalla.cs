/*
 * Holds one importkalla1 string and the artiklarregion rows that refer to it, with that collection
 * started empty.
 */
using System.Collections.Generic;

namespace BRILEVIO.Entities
{
    public partial class importkalla
    {
        public importkalla()
        {
            this.artiklarregion = new HashSet<artiklarregion>();
        }

        public int id { get; set; }
        public string importkalla1 { get; set; }

        public virtual ICollection<artiklarregion> artiklarregion { get; set; }
    }
}
