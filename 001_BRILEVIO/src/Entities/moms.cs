/*
 * Entity for a VAT rate, with the store-department and chain-department VAT links that use it.
 */
namespace BRILEVIO.Entities
{
    using System.Collections.Generic;
    
    /// <summary>
    /// A VAT rate (moms1) of one country (landid).
    /// </summary>
    public partial class moms
    {
        /// <summary>
        /// Both link sets start empty, so they can be enumerated or added to before anything is
        /// loaded.
        /// </summary>
        public moms()
        {
            this.varugrupperbutikmoms = new HashSet<varugrupperbutikmoms>();
            this.varugrupperregionmoms = new HashSet<varugrupperregionmoms>();
        }
    
        public int id { get; set; }
        public int landid { get; set; }
        public decimal moms1 { get; set; }
    
        public virtual ICollection<varugrupperbutikmoms> varugrupperbutikmoms { get; set; }
        public virtual ICollection<varugrupperregionmoms> varugrupperregionmoms { get; set; }
    }
}
