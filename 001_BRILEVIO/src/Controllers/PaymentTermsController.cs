/*
 * Declares an API controller for payment terms that has no actions.
 */
using System.Net.Http;
using System.Web.Http;
using BRILEVIO.Controllers.HelpClasses;
using BRILEVIO.Entities;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers
{
    public class PaymentTermsController : ApiController
    {
    }
}
