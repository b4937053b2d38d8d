/*
 * Empty Web API controller that declares no actions of its own.
 */
using System.Net.Http;
using System.Web.Http;

namespace BRILEVIO.Controllers
{
	public class CurrencyController : ApiController
	{
	}
}
