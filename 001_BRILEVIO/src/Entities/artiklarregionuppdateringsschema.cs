/*
 * Stores one tid value for an artiklarregion row, which holds a collection of these, so a row can
 * have many such times.
 */
namespace BRILEVIO.Entities
{
    using System;
    
    public partial class artiklarregionuppdateringsschema
    {
        public int id { get; set; }
        public int artiklarregionid { get; set; }
        public System.DateTime tid { get; set; }
    
        public virtual artiklarregion artiklarregion { get; set; }
    }
}
