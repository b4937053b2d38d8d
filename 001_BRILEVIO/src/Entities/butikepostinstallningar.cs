/*
 * Holds sender, smtp, port, login and signatur strings for one butikregister, linked both by
 * butikregisterid and by a reference; port and ssl are nullable, so null means unset rather than 0
 * or false.
 */
using System;

namespace BRILEVIO.Entities
{
    public partial class butikepostinstallningar
    {
        public int id { get; set; }
        public int butikregisterid { get; set; }
        public string avsandare { get; set; }
        public string epostadress { get; set; }
        public string smtp { get; set; }
        public Nullable<int> port { get; set; }
        public string anvandarnamn { get; set; }
        public string losen { get; set; }
        public Nullable<bool> ssl { get; set; }
        public string signatur { get; set; }

        public virtual butikregister butikregister { get; set; }
    }
}
