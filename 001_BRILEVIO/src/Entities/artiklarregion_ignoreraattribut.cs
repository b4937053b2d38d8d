/*
 * Holds an id and seven nullable bool flags with no key or reference to any other type; each flag
 * has three states: true, false or null.
 */
namespace BRILEVIO.Entities
{
    using System;
    
    public partial class artiklarregion_ignoreraattribut
    {
        public int id { get; set; }
        public Nullable<bool> varubeskrivning { get; set; }
        public Nullable<bool> streckkod { get; set; }
        public Nullable<bool> katalognr { get; set; }
        public Nullable<bool> leverantor { get; set; }
        public Nullable<bool> inpris { get; set; }
        public Nullable<bool> frifalt { get; set; }
        public Nullable<bool> ignorerabefintlig { get; set; }
    }
}
