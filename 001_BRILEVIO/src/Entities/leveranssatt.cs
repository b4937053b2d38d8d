/*
 * Entity Framework entity for a store's delivery method with a code and name, referenced by
 * customers in kundregister.
 */
namespace BRILEVIO.Entities
{
    using System.Collections.Generic;
    
    /// <summary>
    /// A delivery method of one store (butiksid).
    /// </summary>
    public partial class leveranssatt
    {
        public leveranssatt()
        {
            this.kundregister = new HashSet<kundregister>();
        }
    
        public int id { get; set; }
        public int butiksid { get; set; }
        public string kod { get; set; }
        public string namn { get; set; }
    
        /// <summary>
        /// This navigation is the store row named by butiksid.
        /// </summary>
        public virtual butikregister butikregister { get; set; }
        public virtual ICollection<kundregister> kundregister { get; set; }
    }
}
