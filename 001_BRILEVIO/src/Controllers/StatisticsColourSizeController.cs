/*
 * Declares a Web API controller that defines no actions and holds no state.
 */
using System.Net.Http;
using System.Web;
using System.Web.Http;
using BRILEVIO.Entities;
using BRILEVIO.Models;
using BRILEVIO.Models.SQL;

namespace BRILEVIO.Controllers
{
    public class StatisticsColourSizeController : ApiController
    {
    }
}
