/*
 * Holds one budget for a butikregister row and a short artal, with a decimal total, a procent
 * flag, a nullable varugruppskategorier key and the budgetmanad rows under it.
 */
namespace BRILEVIO.Entities
{
    using System;
    using System.Collections.Generic;
    
    public partial class budget
    {
        public budget()
        {
            this.budgetmanad = new HashSet<budgetmanad>();
        }
    
        /// <summary>
        /// Keys here are long, so budgetmanad's budgetid is long too.
        /// </summary>
        public long id { get; set; }
        public short artal { get; set; }
        public decimal total { get; set; }
        public int butiksid { get; set; }
        public bool procent { get; set; }
        public Nullable<long> varugrupperkategoriid { get; set; }
    
        public virtual butikregister butikregister { get; set; }
        public virtual varugruppskategorier varugruppskategorier { get; set; }
        public virtual ICollection<budgetmanad> budgetmanad { get; set; }
    }
}
