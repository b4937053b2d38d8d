/*
 * Join row that links a rabattgrupper to a butikregister row, with a nullable hamtad DateTime kept
 * for each link.
 */
namespace BRILEVIO.Entities
{
    using System;
    
    public partial class rabattgrupper_butikregister
    {
        public int id { get; set; }
        public int rabattgrupperid { get; set; }
        public int butikregisterid { get; set; }
        public Nullable<System.DateTime> hamtad { get; set; }
    
        public virtual butikregister butikregister { get; set; }
        public virtual rabattgrupper rabattgrupper { get; set; }
    }
}
