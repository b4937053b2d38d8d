using System;
using System.Diagnostics;

namespace BRILEVIO.Classes
{
    /// <summary>
    /// Timing marks of slow requests, written to the trace listeners with the time.
    /// </summary>
    public class ToSlowLog
    {
        public static readonly ToSlowLog I = new ToSlowLog();

        public void Save(string message)
        {
            Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}", DateTime.Now, message), "SlowLog");
        }
    }
}
