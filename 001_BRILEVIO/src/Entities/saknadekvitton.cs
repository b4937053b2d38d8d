/*
 * Entity row that holds a kvittonr and a datum for the butikregister row referenced by butiksid.
 */
namespace BRILEVIO.Entities
{
    using System;
    
    public partial class saknadekvitton
    {
        public int id { get; set; }
        public int butiksid { get; set; }
        public int kvittonr { get; set; }
        public System.DateTime datum { get; set; }
    
        public virtual butikregister butikregister { get; set; }
    }
}
