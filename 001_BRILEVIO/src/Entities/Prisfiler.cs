/*
 * Entity row that stores a file as raw bytes in Filen, with a FilBeskrivning string and the
 * prisfilerjobb rows that reference it.
 */
namespace BRILEVIO.Entities
{
    using System.Collections.Generic;
    
    public partial class Prisfiler
    {
        public Prisfiler()
        {
            // The collection starts empty, so jobs can be added to a new instance without a null
            // check.
            this.prisfilerjobb = new HashSet<prisfilerjobb>();
        }
    
        public int id { get; set; }
        public string FilBeskrivning { get; set; }
        public byte[] Filen { get; set; }
    
        public virtual ICollection<prisfilerjobb> prisfilerjobb { get; set; }
    }
}
