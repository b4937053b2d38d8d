/*
 * Declares a Web API controller for store terminals that defines no actions.
 */
using System.Data.Entity.Core.Objects;
using System.Net.Http;
using System.Web.Http;
using BRILEVIO.Entities;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers
{
    public class StoreTerminalController : ApiController
    {
    }
}
