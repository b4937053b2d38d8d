/*
 * Exposes a Web API endpoint that accepts an error log from unauthenticated callers, passes it to
 * ErrorHelper.SaveExceptionToServer and answers 200 OK.
 */
using System.Net.Http;
using System.Web.Http;
using BRILEVIO.Controllers.HelpClasses;
using BRILEVIO.Models;
using System.Net;

namespace BRILEVIO.Controllers
{
    public class ErrorLogController : ApiController
    {
        public HttpResponseMessage Index()
        {
            return null;
        }

        [AllowAnonymous]
        public HttpResponseMessage Post(ErrorLog errorLog)
        {
            ErrorHelper.SaveExceptionToServer(errorLog);
            return Request.CreateResponse(HttpStatusCode.OK);
        }
	}
}
