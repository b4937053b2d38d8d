/*
 * Serves two read-only Web API lookups for store items over the FENNENOREntities context, both
 * requiring an authenticated caller. Get finds every artiklarbutik row whose artikelnr equals the
 * given item number and eager-loads its related rows. It maps each row to a StoreItem with nested
 * descriptions, prices, stock amounts, barcodes and deliveries, and answers 404 when nothing
 * matches. GetItemId returns the sorted varukod values of all rows whose department belongs to the
 * given store. Each action opens and disposes its own context, so no state is shared between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRILEVIO.Entities;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers
{
    public partial class StoreItemsController : ApiController
    {
        /// <summary>
        ///     Get a storeItem by its itemNumber.
        /// </summary>
        /// <param name="itemNumber">The item number of the storeItem.</param>
        /// <returns>Returns the storeItem or an error if no storeItem is found with that itemNumber.</returns>
        [Authorize]
        public HttpResponseMessage Get(string itemNumber)
        {
            // The context lives only for this request. Every related collection below is turned
            // into a List inside the using block, so the response holds plain objects rather than
            // deferred queries, which would fail once the context is disposed.
            using (var entity = new FENNENOREntities())
            {
                // Nothing is saved here, so automatic change detection is switched off to spare
                // Entity Framework from scanning tracked entities on each query and enumeration.
                entity.Configuration.AutoDetectChangesEnabled = false;

                // The Include calls eager-load the seven related sets with the main rows, so the
                // mapping below reads them without separate loads per row. The query is not
                // executed yet; it stays an IQueryable filtered on artikelnr.
                var artiklarbutiks = entity.artiklarbutik.Include(x => x.varubeskrivningartiklarbutik)
                                           .Include(
                                               x => x.prislistaartiklarbutik)
                                           .Include(x => x.lagersaldoartiklarbutik)
                                           .Include(x => x.enheter)
                                           .Include(x => x.artiklarbutikalternativastreckkoder)
                                           .Include(x => x.artiklarbutikinleverans)
                                           .Include(x => x.varugrupperbutik)
                                           .Where(a => a.artikelnr == itemNumber);

                // Any sends its own existence query before the foreach runs the full query, so a
                // found item costs two trips to the database.
                if (!artiklarbutiks.Any())
                {
                    // An item number that matches no row yields 404 with this message rather than
                    // an empty list.
                    return Request.CreateErrorResponse(HttpStatusCode.NotFound, "No item found with that item number");
                }

                // artikelnr is not assumed unique, so the result is a list; two rows sharing the
                // number would give two StoreItems in the response.
                var itemsList = new List<StoreItem>();

                foreach (artiklarbutik artiklarbutik in artiklarbutiks)
                {
                    // Numeric flags become booleans by comparing with 1 (burword, borttagen,
                    // huvudstreckkod), so any other value, such as 0 or 2, maps to false. A null
                    // inpris on a price becomes BuyPrice 0, while the delivery's inpris is copied
                    // as is. A null levid leaves Supplier null instead of building one.
                    // StorageSpot and Supplier carry only their Id, leaving their other fields at
                    // defaults.
                    itemsList.Add(
                        new StoreItem
                        {
                            Id = artiklarbutik.id,
                            ItemId = artiklarbutik.varukod,
                            StoreItemDescriptions =
                                artiklarbutik.varubeskrivningartiklarbutik.Select(
                                    varubeskrivningartiklarbutik =>
                                    new StoreItemDescription
                                    {
                                        Id = varubeskrivningartiklarbutik.id,
                                        Description = varubeskrivningartiklarbutik.varubeskrivning,
                                        Information = varubeskrivningartiklarbutik.upplysning,
                                        Date = varubeskrivningartiklarbutik.andradatum,
                                        Unread = varubeskrivningartiklarbutik.burword == 1
                                    }).ToList(),
                            StoreItemPrices = artiklarbutik.prislistaartiklarbutik.Select(x => new StoreItemPrice
                                {
                                    Id = x.id,
                                    BuyPrice = x.inpris ?? 0,
                                    Sellprice = x.utpris
                                }).ToList(),
                            StoreDepartment =
                                new StoreDepartment
                                {
                                    Id = artiklarbutik.varugrupp,
                                    StoreId = artiklarbutik.varugrupperbutik.kundid
                                },
                            Barcode = artiklarbutik.streckkod,
                            StoreItemStorageAmounts =
                                artiklarbutik.lagersaldoartiklarbutik.Select(x => new StoreItemStorageAmount
                                    {
                                        Id = x.id,
                                        Amount = x.lagersaldo,
                                        StorageSpot = new StorageSpot {Id = x.lagerplatsid}
                                    })
                                             .ToList(),
                            Supplier = artiklarbutik.levid != null
                                ? new Supplier {ID = artiklarbutik.levid.Value}
                                : null,
                            ItemNumber = artiklarbutik.artikelnr,
                            CatalogNumber = artiklarbutik.katalognr,
                            Extra1 = artiklarbutik.frifalt1,
                            Extra2 = artiklarbutik.frifalt2,
                            Extra3 = artiklarbutik.frifalt3,
                            Extra4 = artiklarbutik.frifalt4,
                            Extra5 = artiklarbutik.frifalt5,
                            Extra6 = artiklarbutik.frifalt6,
                            Extra7 = artiklarbutik.frifalt7,
                            Extra8 = artiklarbutik.frifalt8,
                            Extra9 = artiklarbutik.frifalt9,
                            Extra10 = artiklarbutik.frifalt10,
                            Extra11 = artiklarbutik.frifalt11,
                            Extra12 = artiklarbutik.frifalt12,
                            Unit = new Unit
                                {
                                    Id = artiklarbutik.enhet,
                                    Type = artiklarbutik.enheter.typ
                                },
                            Deleted = artiklarbutik.borttagen == 1,
                            AlternateBarcodes =
                                artiklarbutik.artiklarbutikalternativastreckkoder.Select(
                                    x => new AlternateBarcode
                                        {
                                            Id = x.id,
                                            Barcode = x.streckkod,
                                            Main = x.huvudstreckkod == 1
                                        })
                                             .ToList(),
                            Deliveries = artiklarbutik.artiklarbutikinleverans.Select(x => new StoreItemDelivery
                                {
                                    Id = x.id,
                                    WellaVexId = x.pckassaid,
                                    Date = x.datum,
                                    Amount = x.antal,
                                    BuyPrice = x.inpris,
                                    Clerk = x.sign,
                                    Extra1 = x.frifalt1,
                                    Extra2 = x.frifalt2,
                                    Extra3 = x.frifalt3
                                }).ToList()
                        });
                }
                // The response content is serialized after this method returns and the context is
                // disposed. That works because itemsList holds only materialized objects.
                return Request.CreateResponse(HttpStatusCode.OK, itemsList);
            }
        }

        /// <summary>
        ///     Get all storeItems itemId by the storeitems store id.
        /// </summary>
        /// <returns>Returns all storeItems itemId.</returns>
        [Authorize]
        public HttpResponseMessage GetItemId(int storeId)
        {
            using (var entity = new FENNENOREntities())
            {
                // As in Get, this is a pure read, so change detection is off.
                entity.Configuration.AutoDetectChangesEnabled = false;

                // Filtering on the department's kundid, sorting by varukod and projecting to
                // varukod are all translated into one database query. ToList executes it while the
                // context is still open. A store with no items yields an empty list and still
                // answers 200, unlike Get's 404.
                var artiklarbutikIds = entity.artiklarbutik.Where(ab => ab.varugrupperbutik.kundid == storeId)
                                             .OrderBy(ab => ab.varukod).Select(ab => ab.varukod).ToList();

                return Request.CreateResponse(HttpStatusCode.OK, artiklarbutikIds);
            }
        }
    }
}
