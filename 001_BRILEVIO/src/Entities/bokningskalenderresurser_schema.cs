/*
 * Holds one schema entry for a resursid, with startdatum and slutdatum as DateTime values and
 * starttid and sluttid kept as plain strings.
 */
namespace BRILEVIO.Entities
{
    using System;
    
    public partial class bokningskalenderresurser_schema
    {
        public int id { get; set; }
        public int pckassaid { get; set; }
        public int resursid { get; set; }
        public System.DateTime startdatum { get; set; }
        public System.DateTime slutdatum { get; set; }
        public string starttid { get; set; }
        public string sluttid { get; set; }
    
        public virtual bokningskalenderresurser bokningskalenderresurser { get; set; }
    }
}
