/*
 * Entity row that pairs a Prisfiler (prisfilerid) with a MallarPrisfiler (mallarprisfilerid). It
 * carries a start DateTime, a fardig flag and two counter pairs, raderklara against radertotalt
 * and artiklarklara against artiklartotalt. It owns its prisfilerjobb_butikregister links and its
 * prisfilerjobbfel rows.
 */
namespace BRILEVIO.Entities
{
    using System;
    using System.Collections.Generic;
    
    public partial class prisfilerjobb
    {
        public prisfilerjobb()
        {
            // Both child collections start empty, so a new instance can be given butikregister
            // links and prisfilerjobbfel rows before it is saved.
            this.prisfilerjobb_butikregister = new HashSet<prisfilerjobb_butikregister>();
            this.prisfilerjobbfel = new HashSet<prisfilerjobbfel>();
        }
    
        public int id { get; set; }
        public int prisfilerid { get; set; }
        public int mallarprisfilerid { get; set; }
        public int raderklara { get; set; }
        public int radertotalt { get; set; }
        public System.DateTime start { get; set; }
        public bool fardig { get; set; }
        /// <summary>
        /// Unlike the raderklara and radertotalt pair, these two counters are nullable, so readers
        /// must handle them being unset.
        /// </summary>
        public Nullable<int> artiklarklara { get; set; }
        public Nullable<int> artiklartotalt { get; set; }
    
        public virtual MallarPrisfiler MallarPrisfiler { get; set; }
        public virtual Prisfiler Prisfiler { get; set; }
        public virtual ICollection<prisfilerjobb_butikregister> prisfilerjobb_butikregister { get; set; }
        public virtual ICollection<prisfilerjobbfel> prisfilerjobbfel { get; set; }
    }
}
