/*
 * Entity Framework entity for a country, with the store and region rows that reference it.
 */
namespace BRILEVIO.Entities
{
    using System.Collections.Generic;
    
    /// <summary>
    /// A country. Land1 is the country name; valuta is the key of its currency (valutor).
    /// </summary>
    public partial class land
    {
        public land()
        {
            // The collections start empty so a new country never has null navigation properties.
            this.benamningvarugrupperbutik = new HashSet<benamningvarugrupperbutik>();
            this.prislistaartiklarbutik = new HashSet<prislistaartiklarbutik>();
            this.region = new HashSet<region>();
            this.varubeskrivningartiklarbutik = new HashSet<varubeskrivningartiklarbutik>();
        }
    
        public int id { get; set; }
        public string Land1 { get; set; }
        public int valuta { get; set; }
    
        public virtual ICollection<benamningvarugrupperbutik> benamningvarugrupperbutik { get; set; }
        public virtual ICollection<prislistaartiklarbutik> prislistaartiklarbutik { get; set; }
        public virtual ICollection<region> region { get; set; }
        /// <summary>
        /// This navigation is resolved through the valuta key and is loaded lazily when proxies are
        /// enabled.
        /// </summary>
        public virtual valutor valutor { get; set; }
        public virtual ICollection<varubeskrivningartiklarbutik> varubeskrivningartiklarbutik { get; set; }
    }
}
