/*
 * Entity row with a benamning string, linked to budget rows and to varugrupperregion rows;
 * varugrupperregion holds the matching collection on its side.
 */
namespace BRILEVIO.Entities
{
    using System.Collections.Generic;
    
    public partial class varugruppskategorier
    {
        public varugruppskategorier()
        {
            this.budget = new HashSet<budget>();
            this.varugrupperregion = new HashSet<varugrupperregion>();
        }
    
        /// <summary>
        /// The key is a long, unlike the int keys on the other entities shown.
        /// </summary>
        public long id { get; set; }
        public string benamning { get; set; }
    
        public virtual ICollection<budget> budget { get; set; }
        public virtual ICollection<varugrupperregion> varugrupperregion { get; set; }
    }
}
