/*
 * Declares an API controller that defines no actions.
 */
using System.Net.Http;
using System.Web.Http;

namespace BRILEVIO.Controllers
{
    public class ClientCommandController : ApiController
    {
    }
}
