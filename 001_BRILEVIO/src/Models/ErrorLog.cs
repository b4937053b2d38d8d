/*
 * One logged error of a store: its message, exception text, inner exception and stack trace, and
 * when it was logged.
 */
using System;

namespace BRILEVIO.Models
{
    public class ErrorLog
    {
        public int StoreID { get; set; }
        public string Message { get; set; }
        public string Exception { get; set; }
        public string InnerException { get; set; }
        public string StackTrace { get; set; }
        public DateTime DateLogged { get; set; }
    }
}
