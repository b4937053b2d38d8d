/*
 * For a store, returns the size of its most negative receipt number, or 0 when none is negative.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRILEVIO.Entities;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers
{
    [Authorize]
    public class LastInvoiceController : ApiController
    {
        [Authorize]
        public HttpResponseMessage Get(int storeid)
        {
            var hkEntities = new FENNENOREntities();

            try
            {
                // Min over a store with no sales throws InvalidOperationException, which is caught
                // below.
                var smalestInvoiceNr = hkEntities.forsaljning.Where(f => f.butiksid == storeid).Select(f => f.kvittonr).Min();
                // Positive minimums are clamped so the result is never negative; for example, -42
                // returns 42 and 5 returns 0.
                if (smalestInvoiceNr > 0) {
                    smalestInvoiceNr = 0;
                }
                return Request.CreateResponse(HttpStatusCode.OK, smalestInvoiceNr * (-1));
            }
            catch (InvalidOperationException)
            {
                // A store with no sales returns 0 instead of an error.
                return Request.CreateResponse(HttpStatusCode.OK, 0);
            }
            finally
            {
                // The context is disposed on every path, including after the caught exception.
                if (hkEntities != null)
                    hkEntities.Dispose();
            }
        }
    }
}
