using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;

namespace BRILEVIO.Controllers
{
    public class SessionController : ApiController
    {
        /// <summary>
        /// Check that the current session is authorized
        /// </summary>
        [Authorize]
        public HttpResponseMessage Get()
        {
            // Reaching this line means Authorize accepted the caller; an empty 200 confirms the
            // session.
            var httpResponse = Request.CreateResponse(HttpStatusCode.OK);
            return httpResponse;
        }

    }
}
