/*
 * Entity for a report template: a name, period flags, and five many-to-many sets of stores, store
 * categories, suppliers, regions and departments that it is tied to.
 */
namespace BRILEVIO.Entities
{
    using System.Collections.Generic;
    
    /// <summary>
    /// A report template; each collection is a many-to-many link that narrows the template.
    /// </summary>
    public partial class mallar
    {
        /// <summary>
        /// Each link set starts empty rather than null, so a new template can take links by Add
        /// before it is saved.
        /// </summary>
        public mallar()
        {
            this.butikregister = new HashSet<butikregister>();
            this.butikskategorier = new HashSet<butikskategorier>();
            this.leverantorerregion = new HashSet<leverantorerregion>();
            this.region = new HashSet<region>();
            this.varugrupperregion = new HashSet<varugrupperregion>();
        }
    
        public int id { get; set; }
        public string namn { get; set; }
        /// <summary>
        /// One separate flag per period kind; nothing in this class allows only one of them to be
        /// true.
        /// </summary>
        public bool rullande { get; set; }
        public bool vecka { get; set; }
        public bool manad { get; set; }
        public bool kvartal { get; set; }
        public bool ar { get; set; }
    
        public virtual ICollection<butikregister> butikregister { get; set; }
        public virtual ICollection<butikskategorier> butikskategorier { get; set; }
        public virtual ICollection<leverantorerregion> leverantorerregion { get; set; }
        public virtual ICollection<region> region { get; set; }
        public virtual ICollection<varugrupperregion> varugrupperregion { get; set; }
    }
}
