/*
 * Changes the stock balance of one store-item stock row chosen by id. Post overwrites the balance
 * with the given amount, and ReduceStorageAmount subtracts the amount from it. Each method opens
 * its own context, returns 404 when no row matches, and saves before returning 200.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRILEVIO.Entities;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers
{
    public class StoreItemStorageController : ApiController
    {
        public HttpResponseMessage Post(StoreItemStorageAmount storage)
        {
            using (var db = new FENNENOREntities())
            {
                var lagersaldoartiklarbutik = db.lagersaldoartiklarbutik.Where(l => l.id == storage.Id).FirstOrDefault();
                if (lagersaldoartiklarbutik == null)
                {
                    return Request.CreateResponse(HttpStatusCode.NotFound);
                }
                lagersaldoartiklarbutik.lagersaldo = storage.Amount;
                db.SaveChanges();
                return Request.CreateResponse(HttpStatusCode.OK);
            }
        }

        public HttpResponseMessage ReduceStorageAmount(StoreItemStorageAmount storage)
        {
            using (var db = new FENNENOREntities())
            {
                var lagersaldoartiklarbutik = db.lagersaldoartiklarbutik.Where(l => l.id == storage.Id).FirstOrDefault();
                if (lagersaldoartiklarbutik == null)
                {
                    return Request.CreateResponse(HttpStatusCode.NotFound);
                }
                // Example: a balance of 10 with an Amount of 4 becomes 6. No lower bound is
                // applied, so a larger Amount leaves the balance negative.
                lagersaldoartiklarbutik.lagersaldo -= storage.Amount;
                db.SaveChanges();
                return Request.CreateResponse(HttpStatusCode.OK);
            }

        }


    }
}
