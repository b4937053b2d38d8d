using BRILEVIO.Entities;
using BRILEVIO.Models;
using System.Web.Http;

namespace BRILEVIO.Controllers
{
    /// <summary>
    /// REST api to Get the 3 Item by with highest "antal" sold
    /// </summary>
    public class TopListController : ApiController
    {

    }
}
