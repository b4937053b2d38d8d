/*
 * Returns the assortments linked to a store, projected into StoreAssortments inside the database
 * query. ToList runs the query before the context is disposed.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRILEVIO.Entities;
using BRILEVIO.Models.Assortment;

namespace BRILEVIO.Controllers
{
    /// <summary>
    /// The assortments (sortiment) a store belongs to, as the till fetches them before it saves
    /// chain items.
    /// </summary>
    public class StoreAssortmentController : ApiController
    {
        /// <summary>
        /// An unknown store id returns 200 with an empty list. Id and Assortment.Id both carry the
        /// assortment's id.
        /// </summary>
        [Authorize]
        public HttpResponseMessage Get(int storeid)
        {
            using (var db = new FENNENOREntities())
            {
                var storeAssortments = db.butikregister
                    .Where(b => b.id == storeid)
                    .SelectMany(b => b.sortiment)
                    .Select(s => new StoreAssortments
                    {
                        Id = s.id,
                        StoreId = storeid,
                        Assortment = new Assortment { Id = s.id, AssortmentCode = s.sortimentkod }
                    })
                    .ToList();

                return Request.CreateResponse(HttpStatusCode.OK, storeAssortments);
            }
        }
    }
}
