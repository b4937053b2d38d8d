/*
 * Holds one betalningsmetod by id, namn and notering, with the betalningstyp rows that use it; the
 * constructor starts that set empty.
 */
namespace BRILEVIO.Entities
{
    using System.Collections.Generic;
    
    public partial class betalningsmetod
    {
        public betalningsmetod()
        {
            this.betalningstyp = new HashSet<betalningstyp>();
        }
    
        public int id { get; set; }
        public string namn { get; set; }
        public string notering { get; set; }
    
        public virtual ICollection<betalningstyp> betalningstyp { get; set; }
    }
}
