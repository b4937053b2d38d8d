/*
 * Holds one meddelande with an optional giltigtFrån and giltigtTill and a sprak string; nothing
 * here orders the two dates.
 */
using System;

namespace BRILEVIO.Entities
{
    public partial class infomeddelanden
    {
        public int id { get; set; }
        public string meddelande { get; set; }
        public Nullable<System.DateTime> giltigtFrån { get; set; }
        public Nullable<System.DateTime> giltigtTill { get; set; }
        public string sprak { get; set; }
    }
}
