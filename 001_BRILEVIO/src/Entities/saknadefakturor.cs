/*
 * Entity row that logs a fakturanr for the butikregister row in butiksid, with an optional
 * fakturadatum, a required loggatdatum and a kommentar.
 */
namespace BRILEVIO.Entities
{
    using System;
    
    public partial class saknadefakturor
    {
        public int id { get; set; }
        public int butiksid { get; set; }
        public int fakturanr { get; set; }
        public Nullable<System.DateTime> fakturadatum { get; set; }
        public System.DateTime loggatdatum { get; set; }
        public string kommentar { get; set; }
    
        public virtual butikregister butikregister { get; set; }
    }
}
