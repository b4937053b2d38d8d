/*
 * Holds one b24pricat row with namn, a skapad time, contact strings, a payload string and an
 * antalartiklar count, plus the artiklarregion rows linked to it.
 */
namespace BRILEVIO.Entities
{
    using System;
    using System.Collections.Generic;
    
    public partial class b24pricat
    {
        public b24pricat()
        {
            // The set starts empty; antalartiklar is a separate stored int, not computed from this
            // collection.
            this.artiklarregion = new HashSet<artiklarregion>();
        }
    
        public int id { get; set; }
        public string namn { get; set; }
        public System.DateTime skapad { get; set; }
        public int antalartiklar { get; set; }
        public string kontaktnamn { get; set; }
        public string kontaktmail { get; set; }
        public string payload { get; set; }

        public virtual ICollection<artiklarregion> artiklarregion { get; set; }
    }
}
