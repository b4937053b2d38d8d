/*
 * Maintains store categories (butikskategorier) and the stores (butikregister) linked to each one.
 * Post updates a category when its Id is positive and inserts one otherwise. In both cases it
 * turns StoreIds into store entities loaded from the same context. Delete only flags a category as
 * removed.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using BRILEVIO.Entities;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers
{
    public class StoreCategoriesController : ApiController
    {
        [Authorize]
        public HttpResponseMessage Post(StoreCategory storeCategory)
        {
            using (var hk = new Entities.FENNENOREntities())
            {
                // A positive Id that matches no row yields NotFound instead of creating a new
                // category.
                if (storeCategory.Id > 0)
                {
                    var dbStoreCategory = hk.butikskategorier.Where(c => c.id == storeCategory.Id).FirstOrDefault();
                    if (dbStoreCategory == null)
                    {
                        return Request.CreateResponse(HttpStatusCode.NotFound);
                    }
                    dbStoreCategory.namn = storeCategory.Name;
                    dbStoreCategory.borttagen = storeCategory.Removed;
                    // Clearing the tracked collection first drops every existing link, so the
                    // saved links are exactly the stores found for StoreIds. Ids with no store are
                    // skipped: StoreIds [3, 99] with no store 99 links only store 3.
                    dbStoreCategory.butikregister.Clear();
                    dbStoreCategory.butikregister = hk.butikregister.Where(x => storeCategory.StoreIds.Contains(x.id)).ToList();
                    hk.SaveChanges();
                    return Request.CreateResponse(HttpStatusCode.OK);
                }
                hk.butikskategorier.Add(new butikskategorier { namn = storeCategory.Name, borttagen = storeCategory.Removed, butikregister = hk.butikregister.Where(x => storeCategory.StoreIds.Contains(x.id)).ToList() });
                hk.SaveChanges();
                return Request.CreateResponse(HttpStatusCode.Created);
            }
        }

        [Authorize]
        public HttpResponseMessage Delete(int id)
        {
            using (var hk = new Entities.FENNENOREntities())
            {
                // Ids below 1 are rejected before the database is queried.
                if (id < 1)
                {
                    return Request.CreateResponse(HttpStatusCode.BadRequest);
                }
                var dbCat = hk.butikskategorier.Where(c => c.id == id).FirstOrDefault();
                if (dbCat == null)
                {
                    return Request.CreateResponse(HttpStatusCode.NotFound);
                }
                // This is a soft delete: the row stays and borttagen is set, and Post can clear
                // the flag again through Removed.
                dbCat.borttagen = true;
                hk.SaveChanges();
                return Request.CreateResponse(HttpStatusCode.OK);
            }
        }
    }
}
