/*
 * Stores one error's message, exception, innerexception and stacktrace text for a storeid; a null
 * datelogged means no time was recorded.
 */
using System;

namespace BRILEVIO.Entities
{
    public partial class errorlog
    {
        public int id { get; set; }
        public int storeid { get; set; }
        public string message { get; set; }
        public string exception { get; set; }
        public string innerexception { get; set; }
        public string stacktrace { get; set; }
        public Nullable<System.DateTime> datelogged { get; set; }
    }
}
