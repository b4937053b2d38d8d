/*
 * Searches items that are not deleted and belong to stores the caller may see, returning them as
 * StockItem rows ordered by description. It also holds static helpers that map price, stock,
 * delivery and description entities to API models. The search is a single LINQ-to-Entities query,
 * so the filtering and the first-row lookups run in the database. On any exception, the error is
 * logged through ErrorHelper and a 500 response carrying the exception data is returned.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRILEVIO.Controllers.HelpClasses;
using BRILEVIO.Entities;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers
{
    public partial class StoreItemsController : ApiController
    {
        #region POST
        [Authorize]
        public HttpResponseMessage PostWithFilterGetBySearchString(StoreItemsPost storeItemsPost)
        {
            var searchString = storeItemsPost.SearchString;
            var storeRights = storeItemsPost.StoreRights;

            using (var db = new FENNENOREntities())
            {
                // This context is only read and SaveChanges is never called, so automatic change
                // detection is switched off.
                db.Configuration.AutoDetectChangesEnabled = false;
                try
                {
                    // An item matches when the search string appears in its article number,
                    // barcode, catalog number or first description row. StoreRights holds the
                    // kundid values the item's goods group must match.
                    var query =
                        from ab in db.artiklarbutik
                        where (ab.borttagen == 0)
                              && (storeRights.Contains(ab.varugrupperbutik.kundid))
                              && (ab.artikelnr.Contains(searchString)
                                  || ab.streckkod.Contains(searchString)
                                  || ab.katalognr.Contains(searchString)
                                  ||
                                  ab.varubeskrivningartiklarbutik.FirstOrDefault()
                                      .varubeskrivning.Contains(searchString))

                        select new StockItem()
                        {
                            // An item without a description row gets "Inget namn", and one without
                            // a stock row gets a balance of 0. When several rows exist, only the
                            // first is used.
                            ID = ab.id,
                            StoreID = ab.varugrupperbutik.kundid,
                            StoreName = ab.varugrupperbutik.butikregister.namn,
                            ItemNo = ab.artikelnr,
                            CatalogNo = ab.katalognr,
                            Barcode = ab.streckkod,
                            Description = ab.varubeskrivningartiklarbutik.FirstOrDefault() == null ? "Inget namn" : ab.varubeskrivningartiklarbutik.FirstOrDefault().varubeskrivning,
                            StockBalance = ab.lagersaldoartiklarbutik.FirstOrDefault() == null ? 0 : ab.lagersaldoartiklarbutik.FirstOrDefault().lagersaldo
                        };
                    // ToList runs inside the using block, so the query executes while the context
                    // is still open.
                    var lists = query.OrderBy(x => x.Description).ToList();
                    return Request.CreateResponse(HttpStatusCode.OK, lists);
                }
                catch (Exception exception)
                {
                    string message = "StoreItemsController/PostWithFilterGetBySearchString(StoreItemsPost storeItemsPost) ";
                    ErrorHelper.SaveExceptionToServer(message, exception, 0);
                    return Request.CreateResponse(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(message, exception));

                }
            }
        }

        #endregion

        #region Mapping with own objects
        /// <summary>
        /// Maps a price row and reads a null purchase price as 0. Unlike MapPriceFromDB, it leaves
        /// LandId unset.
        /// </summary>
        static StoreItemPrice MapPriceFromDb(prislistaartiklarbutik x)
        {
            var price = new StoreItemPrice();
            price.Id = x.id;
            price.BuyPrice = (x.inpris == null ? 0 : x.inpris).GetValueOrDefault();
            price.Sellprice = x.utpris;
            return price;
        }

        /// <summary>
        /// Fills only the storage spot's id. MapStorageAmountFromDB also copies the spot's
        /// description and default flag.
        /// </summary>
        static StoreItemStorageAmount MapStorageAmountFromDb(lagersaldoartiklarbutik x)
        {
            return new StoreItemStorageAmount()
            {
                Id = x.id,
                Amount = x.lagersaldo,
                StorageSpot = new StorageSpot
                {
                    Id = x.lagerplatsid
                }
            };
        }

        /// <summary>
        /// Copies a delivery row field by field into the API model without changing any values.
        /// </summary>
        static StoreItemDelivery MapDeliveryFromDB(artiklarbutikinleverans x)
        {
            return new StoreItemDelivery
            {
                Id = x.id,
                PCKassaId = x.pckassaid,
                Date = x.datum,
                Amount = x.antal,
                BuyPrice = x.inpris,
                Clerk = x.sign,
                Extra1 = x.frifalt1,
                Extra2 = x.frifalt2,
                Extra3 = x.frifalt3
            };
        }

        /// <summary>
        /// Convert.ToDecimal turns a null inpris into 0. Besides the price fields, this mapper also
        /// copies the country id.
        /// </summary>
        static StoreItemPrice MapPriceFromDB(prislistaartiklarbutik x)
        {
            return new StoreItemPrice()
            {
                BuyPrice = Convert.ToDecimal(x.inpris),
                Sellprice = x.utpris,
                LandId = x.landid,
                Id = x.id
            };
        }

        static StoreItemDescription MapDescriptionFromDB(varubeskrivningartiklarbutik x)
        {
            return new StoreItemDescription()
            {
                Description = x.varubeskrivning,
                Id = x.id,
                LandId = x.land,
            };
        }

        /// <summary>
        /// Reads the related lagerplatser row, so that navigation must be non-null. A standard
        /// value of 1 marks the default spot.
        /// </summary>
        static StoreItemStorageAmount MapStorageAmountFromDB(lagersaldoartiklarbutik x)
        {
            return new StoreItemStorageAmount
            {
                Amount = x.lagersaldo,
                Id = x.id,
                StorageSpot = new StorageSpot
                {
                    Id = x.lagerplatsid,
                    Description = x.lagerplatser.benämning,
                    IsDefault = x.lagerplatser.standard == 1
                }
            };
        }
        #endregion
    }

}
