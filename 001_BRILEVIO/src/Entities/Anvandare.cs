/*
 * Holds one anvandare row with an id, two integer keys, several text fields and the collection of
 * its forsaljning rows.
 */
namespace BRILEVIO.Entities
{
    using System.Collections.Generic;
    
    public partial class anvandare
    {
        public anvandare()
        {
            // Starts the collection as an empty set rather than null, so rows can be added to a
            // new object at once.
            this.forsaljning = new HashSet<forsaljning>();
        }
    
        public int id { get; set; }
        public int butikregisterid { get; set; }
        public int pckassaid { get; set; }
        public string epost { get; set; }
        public string namn { get; set; }
        public string losenord { get; set; }
        public string kort { get; set; }
        public string signatur { get; set; }
        public string anvandarnamn { get; set; }
    
        public virtual ICollection<forsaljning> forsaljning { get; set; }
    }
}
