/*
 * Entity row that holds a sortimentkod string and the butikregister rows that reference it.
 */
namespace BRILEVIO.Entities
{
    using System.Collections.Generic;
    
    public partial class sortiment
    {
        public sortiment()
        {
            this.butikregister = new HashSet<butikregister>();
        }
    
        public int id { get; set; }
        public string sortimentkod { get; set; }
    
        /// <summary>
        /// Two navigations back to sortiment itself, so the type refers to its own table twice.
        /// </summary>
        public virtual sortiment sortiment1 { get; set; }
        public virtual sortiment sortiment2 { get; set; }
        public virtual ICollection<butikregister> butikregister { get; set; }
    }
}
