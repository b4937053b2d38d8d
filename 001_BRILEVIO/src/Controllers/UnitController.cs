using BRILEVIO.Entities;
using BRILEVIO.Models;
using System.Web.Http;

namespace BRILEVIO.Controllers
{
    /// <summary>
    /// REST api to manage Units i.e quantities fo items
    /// </summary>
    public class UnitController : ApiController
    {

    }
}
