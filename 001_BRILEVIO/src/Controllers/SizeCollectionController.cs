/*
 * Creates, updates and deletes size collections (storleksuppsattningar) and their named columns
 * for authorized callers. Post chooses insert or update from the incoming Id: a non-positive Id
 * inserts a collection with all posted sizes, and a positive Id edits the existing one. Each
 * action opens its own context and commits with one SaveChanges.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using BRILEVIO.Entities;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers
{
    [Authorize]
    public class SizeCollectionController : ApiController
    {
        [Authorize]
        public HttpResponseMessage Post(SizeCollection sizeCollection)
        {
            if (sizeCollection == null)
            {
                return Request.CreateResponse(HttpStatusCode.BadRequest);
            }
            using (var hk = new Entities.FENNENOREntities())
            {

                // The new columns reference the still unsaved collection object, so one
                // SaveChanges inserts the parent and its children together and fills in their
                // keys.
                if (sizeCollection.Id <= 0)
                {
                    var storleksUppsattning = new storleksuppsattningar();
                    storleksUppsattning.namn = sizeCollection.Name;
                    hk.storleksuppsattningar.Add(storleksUppsattning);
                    foreach (var size in sizeCollection.Sizes)
                    {
                        hk.storleksuppsattningarkolumner.Add(new storleksuppsattningarkolumner { storleksuppsattningar = storleksUppsattning, namn = size.Name });
                    }
                    hk.SaveChanges();
                    return Request.CreateResponse(HttpStatusCode.Created);
                }
                else
                {
                    var storleksUppsattning = hk.storleksuppsattningar.Where(s => s.id == sizeCollection.Id).FirstOrDefault();
                    if (storleksUppsattning == null)
                    {
                        return Request.CreateResponse(HttpStatusCode.NotFound);
                    }
                    storleksUppsattning.namn = sizeCollection.Name;
                    // Sizes with Id <= 0 become new columns and sizes with a positive Id rename
                    // existing ones. Existing columns missing from the posted list are left as
                    // they are, not deleted.
                    foreach (var sizeCollectionColumn in sizeCollection.Sizes.Where(x => x.Id <= 0))
                    {
                        hk.storleksuppsattningarkolumner.Add(new storleksuppsattningarkolumner { storleksuppsattningar = storleksUppsattning, namn = sizeCollectionColumn.Name });
                    }
                    foreach (var sizeCollectionColumn in sizeCollection.Sizes.Where(x => x.Id > 0))
                    {
                        // First throws InvalidOperationException when no column of this collection
                        // has the posted Id, for example an Id that belongs to another collection.
                        var col = storleksUppsattning.storleksuppsattningarkolumner.First(x => x.id == sizeCollectionColumn.Id);
                        col.namn = sizeCollectionColumn.Name;
                    }
                    hk.SaveChanges();
                    return Request.CreateResponse(HttpStatusCode.OK);
                }
            }
        }

        /// <summary>
        /// Removes the collection row outright, whereas StoreCategoriesController.Delete only sets
        /// a flag.
        /// </summary>
        [Authorize]
        public HttpResponseMessage Delete(int id)
        {
            using (var hk = new Entities.FENNENOREntities())
            {
                var sg = hk.storleksuppsattningar.Where(s => s.id == id).FirstOrDefault();
                if (sg == null)
                {
                    return Request.CreateResponse(HttpStatusCode.NotFound);
                }

                hk.storleksuppsattningar.Remove(sg);
                hk.SaveChanges();
            }

            return Request.CreateResponse(HttpStatusCode.OK);
        }
    }
}
