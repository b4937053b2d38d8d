/*
 * Declares a Web API controller that defines no actions of its own.
 */
using System.Net.Http;
using System.Web;
using System.Web.Http;
using BRILEVIO.Entities;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers
{
    public class SiteMessageController : ApiController
    {
    }
}
