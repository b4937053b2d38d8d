/*
 * Declares an empty API controller; no action methods are defined here.
 */
#region Using Directives
using System.Net.Http;
using System.Web.Http;
using BRILEVIO.Entities;
#endregion

namespace BRILEVIO.Controllers
{
    public class CustomerCategoriesController : ApiController
    {
    }
}
