using BRILEVIO.Entities;
using BRILEVIO.Models;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace BRILEVIO.Controllers
{
    public class PromotionController : ApiController
    {
        [Authorize]
        public HttpResponseMessage Post(Promotion pro)
        {
            using (var context = new FENNENOREntities())
            {
                // A missing list is treated as empty, so an update with no ids detaches every
                // chain item from the promotion.
                pro.ChainItemIds = pro.ChainItemIds ?? new System.Collections.Generic.List<int>();
                var promotion = context.kampanjer.Where(b => b.id == pro.Id).FirstOrDefault();
                if (promotion != null)
                {
                    promotion.datumfran = pro.DateFrom;
                    promotion.datumtill = pro.DateTo;
                    promotion.namn = pro.Name;

                    // The request list is the full desired set: ids only on the server are
                    // removed, ids only in the request are added, shared ids are left alone.
                    var toAddOrRemove = pro.ChainItemIds.ToList();
                    var existingChainIds = promotion.artiklarregion.Select(x => x.id).ToList();

                    var chainDiffFromData = existingChainIds.Except(toAddOrRemove);
                    var itemDiffFromServer = toAddOrRemove.Except(existingChainIds);

                    foreach (var chainItemId in chainDiffFromData)
                    {
                        // First throws when a chain item id no longer exists, so the whole request
                        // fails before SaveChanges.
                        promotion.artiklarregion.Remove(context.artiklarregion.First(x => x.id == chainItemId));
                    }
                    foreach (var chainDepartmentId in itemDiffFromServer)
                    {
                        promotion.artiklarregion.Add(context.artiklarregion.First(x => x.id == chainDepartmentId));
                    }
                    // SaveChanges returns 0 when nothing differs from the stored row, which is
                    // reported as NotModified rather than OK.
                    int status = context.SaveChanges();
                    if (status > 0)
                    {
                        return Request.CreateResponse(HttpStatusCode.OK);
                    }
                    else
                    {
                        return Request.CreateResponse(HttpStatusCode.NotModified);
                    }
                }
                else
                {
                    // Ids are not known until SaveChanges, so Id on the request is ignored here
                    // and a new row is always created.
                    var kampanj = new kampanjer() { datumfran = pro.DateFrom, datumtill = pro.DateTo, namn = pro.Name };
                    foreach (var chainItemId in pro.ChainItemIds)
                    {
                        // FirstOrDefault yields null for an unknown id and that null is added to
                        // the collection, unlike the update path which throws.
                        kampanj.artiklarregion.Add(context.artiklarregion.Where(x => x.id == chainItemId).FirstOrDefault());
                    }
                    context.kampanjer.Add(kampanj);

                    if (context.SaveChanges() > 0)
                    {
                        return Request.CreateResponse(HttpStatusCode.Created);
                    }
                    else
                    {
                        return Request.CreateResponse(HttpStatusCode.NotModified);
                    }
                }
            }
        }

        [Authorize]
        public HttpResponseMessage Delete(int id)
        {
            using (var context = new FENNENOREntities())
            {
                var promotion = context.kampanjer.Where(b => b.id == id).FirstOrDefault();
                if (promotion != null)
                {
                    context.kampanjer.Remove(promotion);
                    // The SaveChanges result is not checked, so OK is returned once the row was
                    // found.
                    context.SaveChanges();

                    return Request.CreateResponse(HttpStatusCode.OK);
                }
                else
                {
                    return Request.CreateResponse(HttpStatusCode.NotFound);
                }
            }
        }
    }
}
