/*
 * Serves an authorized GET that reads every row of the moms set and returns them as a list of Vat
 * objects with HTTP 200.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRILEVIO.Entities;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers
{
    public class VatController : ApiController
    {
        private FENNENOREntities hk = new FENNENOREntities();

        [Authorize]
        public HttpResponseMessage Get()
        {
            var moms = from v in hk.moms
                select v;

            // ToList runs the query inside the action, so an empty set gives 200 with an empty
            // list.
            return Request.CreateResponse(HttpStatusCode.OK, moms.Select(vat => new Vat
                {
                    Id = vat.id,
                    LandId = vat.landid,
                    VatValue = vat.moms1,
                }).ToList());
        }
    }
}
