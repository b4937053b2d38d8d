/*
 * Exposes Web API actions over temporary prices stored through the FENNENOREntities context: Post
 * inserts or updates a price and its store links, Delete flags a price as removed, GetByStoreId
 * lists prices a store still has to fetch, and CheckIn marks one store link as fetched. The link
 * field hamtad is the shared state between them. Post (on links it keeps) and Delete set it to
 * null, so the price shows up again in GetByStoreId. CheckIn stamps it with the current UTC time,
 * which drops the price from that store's list. Each action opens its own context and saves at
 * most once.
 */
using BRILEVIO.Entities;
using BRILEVIO.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Dynamic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Configuration;
using System.Web.Http;
using System.Web.Http.Description;

namespace BRILEVIO.Controllers
{
    public class TemporaryPriceController : ApiController
    {
        /// <summary>Creates or updates a temporary price.</summary>
        /// <param name="temporaryPrice">Temporary Price.</param>
        /// <returns>Response.</returns>
        [Authorize]
        public HttpResponseMessage Post(TemporaryPrice temporaryPrice)
        {
            // An invalid model returns 400 with no body before any database access.
            if (!ModelState.IsValid)
                return Request.CreateResponse(HttpStatusCode.BadRequest);

            using (FENNENOREntities db = new FENNENOREntities()) {
                // Only a positive Id takes the update path. Zero or negative ids insert a new row,
                // and the new row's key is not taken from the request.
                if (temporaryPrice.Id > 0) {   // Update
                    var existing = db.tillfalligtpris.Where(p => p.id == temporaryPrice.Id).FirstOrDefault();
                    if (existing == null)
                        return Request.CreateResponse(HttpStatusCode.NotFound);
                    // ChainItem must not be null here. Writes use only its Id, while GetByStoreId
                    // fills only ItemNumber.
                    existing.artiklarregionid = temporaryPrice.ChainItem.Id;
                    existing.datumfran = temporaryPrice.DateFrom;
                    existing.datumtill = temporaryPrice.DateTo;
                    // An empty or whitespace time becomes null. Any other text goes through
                    // TimeSpan.Parse, so "14:30" gives 14 h 30 min, and unparseable text throws
                    // before anything is saved.
                    existing.tidfran = !String.IsNullOrWhiteSpace(temporaryPrice.TimeFrom) ? TimeSpan.Parse(temporaryPrice.TimeFrom) : (TimeSpan?)null;
                    existing.tidtill = !String.IsNullOrWhiteSpace(temporaryPrice.TimeTo) ? TimeSpan.Parse(temporaryPrice.TimeTo) : (TimeSpan?)null;
                    existing.pris = temporaryPrice.Price;
                    existing.textrad = temporaryPrice.Text;
                    existing.mandag = temporaryPrice.Monday;
                    existing.tisdag = temporaryPrice.Tuesday;
                    existing.onsdag = temporaryPrice.Wednesday;
                    existing.torsdag = temporaryPrice.Thursday;
                    existing.fredag = temporaryPrice.Friday;
                    existing.lordag = temporaryPrice.Saturday;
                    existing.sondag = temporaryPrice.Sunday;

                    // The store lists are compared as sets. For example, old {1,2,3} and new {2,4}
                    // add 4, remove 1 and 3, and keep 2. Except and Intersect drop duplicates, so
                    // a store listed twice gets one link.
                    var oldStoreIds = existing.tillfalligtpris_butikregister.Select(x => x.butikregisterid).ToList();
                    var newStoreIds = temporaryPrice.TemporaryPriceStores.Select(x => x.StoreId).ToList();
                    var addStoresIds = newStoreIds.Except(oldStoreIds);
                    var removeStoresIds = oldStoreIds.Except(newStoreIds);
                    var existsStoreIds = oldStoreIds.Intersect(newStoreIds);

                    // Each new link points at the tracked entity through the navigation property,
                    // so SaveChanges fills in its price id.
                    foreach (int storeId in addStoresIds) {
                        db.tillfalligtpris_butikregister.Add(new tillfalligtpris_butikregister() {
                            tillfalligtpris = existing,
                            butikregisterid = storeId
                        });
                    }
                    foreach (int storeId in removeStoresIds) {
                        // The link is looked up in the database by the store and price id pair. It
                        // exists because its store id came from existing's own collection.
                        db.tillfalligtpris_butikregister.Remove(db.tillfalligtpris_butikregister
                            .First(x => x.butikregisterid == storeId && x.tillfalligtprisid == existing.id));
                    }
                    foreach (int storeId in existsStoreIds) {
                        // Clearing hamtad on kept links makes the changed price pending again for
                        // those stores in GetByStoreId.
                        existing.tillfalligtpris_butikregister.First(x => x.butikregisterid == storeId).hamtad = null;
                    }

                } else {    // Insert
                    var newPris = new tillfalligtpris() {
                        artiklarregionid = temporaryPrice.ChainItem.Id,
                        datumfran = temporaryPrice.DateFrom,
                        datumtill = temporaryPrice.DateTo,
                        tidfran = !String.IsNullOrWhiteSpace(temporaryPrice.TimeFrom) ? TimeSpan.Parse(temporaryPrice.TimeFrom) : (TimeSpan?)null,
                        tidtill = !String.IsNullOrWhiteSpace(temporaryPrice.TimeTo) ? TimeSpan.Parse(temporaryPrice.TimeTo) : (TimeSpan?)null,
                        pris = temporaryPrice.Price,
                        textrad = temporaryPrice.Text,
                        mandag = temporaryPrice.Monday,
                        tisdag = temporaryPrice.Tuesday,
                        onsdag = temporaryPrice.Wednesday,
                        torsdag = temporaryPrice.Thursday,
                        fredag = temporaryPrice.Friday,
                        lordag = temporaryPrice.Saturday,
                        sondag = temporaryPrice.Sunday
                    };
                    // Builds one link per entry in TemporaryPriceStores. Setting both the
                    // collection and the back reference lets SaveChanges insert the price and its
                    // links together and assign the new key to each link.
                    newPris.tillfalligtpris_butikregister = temporaryPrice.TemporaryPriceStores.Select(x => new tillfalligtpris_butikregister() {
                        tillfalligtpris = newPris,
                        butikregisterid = x.StoreId
                    }).ToList<tillfalligtpris_butikregister>();                   
                    db.tillfalligtpris.Add(newPris);
                }
                // A single SaveChanges commits the field changes, link additions and link removals
                // together.
                db.SaveChanges();
                return Request.CreateResponse(HttpStatusCode.OK);
            }
        }

        /// <summary>Delete temporary price.</summary>
        /// <param name="id">Temporary price id.</param>
        /// <returns>Response.</returns>
        [Authorize]
        public HttpResponseMessage Delete(int id)
        {
            using (FENNENOREntities db = new FENNENOREntities()) {
                // Soft-deleted rows are still found here. Deleting an already removed price
                // therefore returns OK and offers the removal to its stores again.
                tillfalligtpris temporaryPrice = db.tillfalligtpris.Where(p => p.id == id).FirstOrDefault();
                if (temporaryPrice == null)
                    return Request.CreateResponse(HttpStatusCode.NotFound);

                // Soft delete: the row and its store links stay in the database and the flag marks
                // the price as removed. Clearing hamtad on every store link offers the removal to
                // each store again, until its till checks it in.
                temporaryPrice.borttagen = true;
                foreach (var store in temporaryPrice.tillfalligtpris_butikregister)
                    store.hamtad = null;
                db.SaveChanges();

                return Request.CreateResponse(HttpStatusCode.OK);
            }
        }

        /// <summary>Marks as checked in temporary price by store and wellavexid.</summary>
        /// <param name="id">Temporary price id.</param>
        /// <param name="storeId">StoreId.</param>
        /// <param name="wellavexId">WellaVexId.</param>
        /// <returns>Response.</returns>
        [Authorize]
        [HttpGet]
        public HttpResponseMessage CheckIn(int id, int storeId, int wellavexId)
        {
            using (FENNENOREntities db = new FENNENOREntities()) {
                // A link is identified by the pair of price id and store id. A missing pair gives
                // 404 and saves nothing.
                var temporaryPriceStore = db.tillfalligtpris_butikregister
                    .Where(c => c.tillfalligtprisid == id && c.butikregisterid == storeId).FirstOrDefault();

                if (temporaryPriceStore == null)
                    return Request.CreateResponse(HttpStatusCode.NotFound);

                // After this stamp the price no longer matches the pending filter in GetByStoreId
                // for this store, until Post or Delete clears it again.
                temporaryPriceStore.hamtad = DateTime.UtcNow;
                // wellavexId is stored as given, with no check against other data.
                temporaryPriceStore.wellavexid = wellavexId;
                db.SaveChanges();

                return Request.CreateResponse(HttpStatusCode.OK);
            }
        }
         
        /// <summary>Temporary prices of a store that the store has not fetched yet.</summary>
        /// <param name="storeId">StoreId.</param>
        /// <returns>List of TemporaryPrice; Removed marks the deleted ones.</returns>
        [Authorize]
        [HttpGet]
        public HttpResponseMessage GetByStoreId(int storeId)
        {
            using (FENNENOREntities db = new FENNENOREntities()) {
                // A price is selected when at least one of its links belongs to storeId and has a
                // null hamtad. Removed prices are included so the store can learn of the deletion.
                var prices = db.tillfalligtpris
                    .Where(p => p.tillfalligtpris_butikregister.Any(x => x.butikregisterid == storeId && x.hamtad == null))
                    .ToList();

                // Mapping runs in memory after the query. ItemNumber is trimmed. Times are written
                // by TimeSpan.ToString, so 14 h 30 min becomes "14:30:00", which TimeSpan.Parse in
                // Post reads back. TemporaryPriceStores lists every store of the price, not only
                // storeId.
                var result = prices.Select(p => new TemporaryPrice() {
                    Id = p.id,
                    ChainItem = new ChainItem() { ItemNumber = p.artiklarregion.artikelnr.Trim() },
                    DateFrom = p.datumfran,
                    DateTo = p.datumtill,
                    TimeFrom = p.tidfran.HasValue ? p.tidfran.Value.ToString() : null,
                    TimeTo = p.tidtill.HasValue ? p.tidtill.Value.ToString() : null,
                    Price = p.pris,
                    Text = p.textrad,
                    Monday = p.mandag,
                    Tuesday = p.tisdag,
                    Wednesday = p.onsdag,
                    Thursday = p.torsdag,
                    Friday = p.fredag,
                    Saturday = p.lordag,
                    Sunday = p.sondag,
                    Removed = p.borttagen,
                    TemporaryPriceStores = p.tillfalligtpris_butikregister.Select(x => new TemporaryPriceStore() {
                        StoreId = x.butikregisterid,
                        WellaVexId = x.wellavexid
                    }).ToList()
                }).ToList();

                // The list is serialised as the body. A store with nothing pending gets an empty
                // list with 200.
                return Request.CreateResponse(HttpStatusCode.OK, result);
            }
        }
    }
}
