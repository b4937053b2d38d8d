/*
 * Returns, to authorized callers, one text line with the server's time zone name and local time.
 */
using BRILEVIO.Controllers.HelpClasses;
using BRILEVIO.Models;
using System;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Script.Serialization;

namespace BRILEVIO.Controllers
{
    public class ServerTimeController : ApiController
    {
        /// <summary>
        /// Get current serverTime
        /// </summary>
        [Authorize]
        public string Get()
        
        {
            // StandardName stays the same during daylight saving, while DateTime.Now uses the
            // server's local clock.
            return  string.Format("Timezone: {0} Time: {1}", TimeZone.CurrentTimeZone.StandardName, DateTime.Now);
        }

    }
}
