/*
 * Entity row that holds a Version string and an optional DateCreated under an integer ID.
 */
namespace BRILEVIO.Entities
{
    using System;
    
    public partial class VersionsServices
    {
        public int ID { get; set; }
        public string Version { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
    }
}
