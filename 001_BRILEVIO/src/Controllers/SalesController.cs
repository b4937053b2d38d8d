/*
 * Accepts an authorized POST of sales records, passes them to SalesHelper.SaveSales and returns
 * that helper's HTTP response to the caller unchanged.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using BRILEVIO.Controllers.HelpClasses;
using BRILEVIO.Entities;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers
{
    public class SalesController : ApiController
    {
        [Authorize]
        public HttpResponseMessage Post(IEnumerable<Sales> sales)
        {
            var response = SalesHelper.SaveSales(sales);
            return response;

        }

    }
}
