/*
 * Holds one bokningskalenderanvandare row of contact and login strings and the
 * bokningskalenderbokningar rows tied to it; the constructor starts that set empty.
 */
namespace BRILEVIO.Entities
{
    using System.Collections.Generic;
    
    public partial class bokningskalenderanvandare
    {
        public bokningskalenderanvandare()
        {
            this.bokningskalenderbokningar = new HashSet<bokningskalenderbokningar>();
        }
    
        public int id { get; set; }
        /// <summary>
        /// kundnr is a string here, and bokningskalenderbokningar carries its own kundnr string as
        /// well.
        /// </summary>
        public string kundnr { get; set; }
        public string fornamn { get; set; }
        public string efternamn { get; set; }
        public string telefonnummer { get; set; }
        public string epost { get; set; }
        public string anvandarnamn { get; set; }
        public string losenord { get; set; }
    
        public virtual ICollection<bokningskalenderbokningar> bokningskalenderbokningar { get; set; }
    }
}
