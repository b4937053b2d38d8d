/*
 * Writes a batch of store items from a client into the store item tables, creating missing items
 * and updating existing ones with their prices, descriptions, storage amounts and deliveries. All
 * items share one context, and each item's changes go to the database in their own SaveChanges
 * call. A failure before or during that save is logged through ErrorHelper and undone with
 * DatabaseHelper.DiscardChanges, so it does not leak into the next item's save. An item is found
 * by its ItemId within the store given by StoreDepartment.StoreId, and the reply reports how many
 * saves failed, how many items were updated and how many were created.
 */
using System;
using System.Collections.Generic;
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
        /// <summary>
        /// A null body gets 406 Not Acceptable. An empty list gets 200 with all three counts at
        /// zero. Items that are null, lack a StoreDepartment or are skipped by a check before the
        /// save count in none of the three numbers.
        /// </summary>
        [Authorize]
        public HttpResponseMessage Post(IEnumerable<StoreItem> storeItems)
        {
            // These three counters make up the text of the reply; only a failed SaveChanges raises
            // errorCounter.
            var updatedCounter = 0;
            var createdCounter = 0;
            var errorCounter = 0;
            // These flags mark which counter the current item raised, so a failed save can take
            // back that increment; they are cleared after a successful save.
            var createdNew = false;
            var updatedOld = false;

            if(storeItems != null)
            {
                // One context serves the whole batch. DiscardChanges resets every pending entry in
                // it, so it also removes anything else the current item left pending.
                using(var entities = new FENNENOREntities())
                {
                    foreach(var storeItem in storeItems)
                    {
                        if(storeItem != null && storeItem.StoreDepartment != null) 
                        {
                            var storeId = storeItem.StoreDepartment.StoreId;

                            // Get new Supplier ID if any
                            if(storeItem.Supplier != null)
                            {
                                // This runs before the item lookup and the checks below, so it
                                // happens even when the item is later skipped; its return value
                                // replaces the ID sent by the client.
                                storeItem.Supplier.ID = SupplierHelper.SaveSupplier(entities, storeItem.Supplier);
                            }

                            // The item number and the incoming Id play no part in the lookup; an
                            // item counts as existing when a row of one of this store's groups has
                            // the same varukod. The save at the end of each item means a later
                            // entry with the same ItemId in the batch finds that row and updates
                            // it.
                            var currentItem = entities.artiklarbutik.FirstOrDefault(items => items.varukod == storeItem.ItemId && items.varugrupperbutik.kundid == storeItem.StoreDepartment.StoreId);
                            if(currentItem == null)
                            {
                                // Get ArtiklarbutikGroup ID
                                var group = entities.varugrupperbutik.FirstOrDefault(v => v.kundid == storeItem.StoreDepartment.StoreId
                                    && v.gruppid == storeItem.StoreDepartment.GroupId);

                                // New items need a group with both the store id and the GroupId;
                                // otherwise the item is logged and skipped before anything is
                                // added.
                                if(group != null)
                                {
                                    // Checked before the article is built because Unit.Id is read
                                    // below. Nothing has been added to the context at this point,
                                    // so a plain continue needs no discard.
                                    if(storeItem.Unit == null)
                                    {
                                        ErrorHelper.SaveExceptionToServer(new Exception(String.Format("Item (ID: {0}, No: {1}) does not contain unit", storeItem.Id, storeItem.ItemNumber)), storeId);
                                        continue;
                                    }

                                    // The new row takes the client's Id as its key, and borttagen
                                    // = 0 marks it as not deleted.
                                    var newArticle = new artiklarbutik
                                    {
                                        id = storeItem.Id,
                                        varugrupp = group.id,
                                        katalognr = storeItem.CatalogNumber,
                                        streckkod = storeItem.Barcode,
                                        varukod = storeItem.ItemId,
                                        artikelnr = storeItem.ItemNumber,
                                        enhet = storeItem.Unit.Id,
                                        frifalt1 = storeItem.Extra1,
                                        frifalt2 = storeItem.Extra2,
                                        frifalt3 = storeItem.Extra3,
                                        frifalt4 = storeItem.Extra4,
                                        frifalt5 = storeItem.Extra5,
                                        frifalt6 = storeItem.Extra6,
                                        frifalt7 = storeItem.Extra7,
                                        frifalt8 = storeItem.Extra8,
                                        frifalt9 = storeItem.Extra9,
                                        frifalt10 = storeItem.Extra10,
                                        frifalt11 = storeItem.Extra11,
                                        frifalt12 = storeItem.Extra12,
                                        borttagen = 0,
                                    };

                                    // Only a positive supplier ID sets levid; otherwise the column
                                    // keeps its default.
                                    if(storeItem.Supplier != null && storeItem.Supplier.ID > 0)
                                    {
                                        newArticle.levid = storeItem.Supplier.ID;
                                    }

                                    entities.artiklarbutik.Add(newArticle);

                                    // Setup item prices
                                    if(storeItem.StoreItemPrices != null && storeItem.StoreItemPrices.Any())
                                    {
                                        foreach(var price in storeItem.StoreItemPrices)
                                        {
                                            // The row is tied to the article through the
                                            // navigation property rather than an id, so the
                                            // foreign key is filled in when both rows are inserted
                                            // in the same save.
                                            var newPrice = new prislistaartiklarbutik
                                            {
                                                artiklarbutik = newArticle,
                                                inpris = price.BuyPrice,
                                                utpris = price.Sellprice,
                                                landid = price.LandId
                                            };

                                            entities.prislistaartiklarbutik.Add(newPrice);
                                        }
                                    }
                                    else
                                    {
                                        // Prices are required for a new item: without them the
                                        // item is logged and skipped.
                                        ErrorHelper.SaveExceptionToServer(new ErrorLog{
                                            StoreID = storeId, 
                                            Message = String.Format("ID:{0}, ItemID: {1} Art.No:{2} StoreItem contains no prices.", storeItem.Id, storeItem.ItemId, storeItem.ItemNumber),
                                            DateLogged = DateTime.Now
                                        });

                                        // Detaches the article added above; without this the next
                                        // item's SaveChanges would still insert it.
                                        DatabaseHelper.DiscardChanges(entities);
                                        continue;
                                    }

                                    // Setup item description
                                    if(storeItem.StoreItemDescriptions != null && storeItem.StoreItemDescriptions.Any())
                                    {
                                        foreach(var description in storeItem.StoreItemDescriptions)
                                        {
                                            var newDescription = new varubeskrivningartiklarbutik
                                            {
                                                artiklarbutik = newArticle,
                                                land = description.LandId,
                                                varubeskrivning = description.Description
                                            };

                                            entities.varubeskrivningartiklarbutik.Add(newDescription);
                                        }
                                    }
                                    else
                                    {
                                        ErrorHelper.SaveExceptionToServer(new ErrorLog{
                                            StoreID = storeId, 
                                            Message = String.Format("ID:{0}, ItemID: {1} Art.No:{2} StoreItem contains no descriptions.", storeItem.Id, storeItem.ItemId, storeItem.ItemNumber),
                                            DateLogged = DateTime.Now
                                        });
                                        DatabaseHelper.DiscardChanges(entities);
                                        continue;
                                    }

                                    // Setup item storage amounts
                                    if(storeItem.StoreItemStorageAmounts != null && storeItem.StoreItemStorageAmounts.Any())
                                    {
                                        foreach(var storage in storeItem.StoreItemStorageAmounts)
                                        {
                                            var newStorage = new lagersaldoartiklarbutik
                                            {
                                                lagerplatser = group.butikregister.lagerplatser.FirstOrDefault(),
                                                artiklarbutik = newArticle,
                                                lagersaldo = storage.Amount,
                                            };

                                            entities.lagersaldoartiklarbutik.Add(newStorage);
                                        }
                                    }

                                    // Setup item deliveries
                                    if(storeItem.Deliveries != null && storeItem.Deliveries.Any())
                                    {
                                        foreach(var delivery in storeItem.Deliveries)
                                        {
                                            var newDelivery = new artiklarbutikinleverans
                                            {
                                                artiklarbutik = newArticle,
                                                pckassaid = delivery.PCKassaId,
                                                datum = delivery.Date,
                                                antal = delivery.Amount,
                                                inpris = delivery.BuyPrice,
                                                sign = delivery.Clerk,
                                                frifalt1 = delivery.Extra1,
                                                frifalt2 = delivery.Extra2,
                                                frifalt3 = delivery.Extra3,
                                            };

                                            entities.artiklarbutikinleverans.Add(newDelivery);
                                        }
                                    }
                                }
                                else
                                {
                                    // The message shows StoreDepartment.Id, although the lookup
                                    // above used GroupId.
                                    String message = String.Format("The given StoreDepartment StoreId={0}, ID={1} does not exist, StoreItem not created", storeId, storeItem.StoreDepartment.Id);
                                    var log = new ErrorLog()
                                    {
                                        Message = message,
                                        StoreID = storeId,
                                        Exception = "N/A",
                                        InnerException = "N/A",
                                        StackTrace = "N/A"
                                    };
                                    ErrorHelper.SaveExceptionToServer(log);
                                    continue;
                                }

                                // Counted before the save; if the save fails, the createdNew flag
                                // lets the catch below take this back.
                                createdCounter++;
                                createdNew = true;
                            }
                            else
                            {
                                // Update old item
                                try
                                {
                                    currentItem.streckkod = storeItem.Barcode;
                                    currentItem.katalognr = storeItem.CatalogNumber;

                                    // Moves the item to the group matching StoreId and GroupId.
                                    // When no group matches, FirstOrDefault gives the default
                                    // value of the id.
                                    currentItem.varugrupp = entities.varugrupperbutik.Where(grpid => grpid.kundid == storeItem.StoreDepartment.StoreId
                                    && grpid.gruppid == storeItem.StoreDepartment.GroupId).Select(id => id.id).FirstOrDefault();
                                    currentItem.varukod = storeItem.ItemId;
                                    // As on creation, only a positive supplier ID replaces levid;
                                    // otherwise the current supplier stays.
                                    if(storeItem.Supplier != null && storeItem.Supplier.ID > 0)
                                    {
                                        currentItem.levid = storeItem.Supplier.ID;
                                    }
                                    currentItem.artikelnr = storeItem.ItemNumber;
                                    currentItem.enhet = storeItem.Unit.Id;
                                    currentItem.frifalt1 = storeItem.Extra1;
                                    currentItem.frifalt2 = storeItem.Extra2;
                                    currentItem.frifalt3 = storeItem.Extra3;
                                    currentItem.frifalt4 = storeItem.Extra4;
                                    currentItem.frifalt5 = storeItem.Extra5;
                                    currentItem.frifalt6 = storeItem.Extra6;
                                    currentItem.frifalt7 = storeItem.Extra7;
                                    currentItem.frifalt8 = storeItem.Extra8;
                                    currentItem.frifalt9 = storeItem.Extra9;
                                    currentItem.frifalt10 = storeItem.Extra10;
                                    currentItem.frifalt11 = storeItem.Extra11;
                                    currentItem.frifalt12 = storeItem.Extra12;
                                    // An update always clears the deleted mark, so a deleted item
                                    // sent again becomes active.
                                    currentItem.borttagen = 0;

                                    // Setup item prices
                                    if(storeItem.StoreItemPrices != null && storeItem.StoreItemPrices.Any())
                                    {
                                        foreach(var price in storeItem.StoreItemPrices)
                                        {
                                            // Existing prices are matched by item and country; a
                                            // price for a country the item has no row for is
                                            // ignored, never added.
                                            var newPrice = entities.prislistaartiklarbutik.FirstOrDefault(p => p.artiklarkunderid == currentItem.id && p.landid == price.LandId);

                                            if(newPrice!= null)
                                            {
                                                newPrice.inpris = price.BuyPrice;
                                                newPrice.utpris = price.Sellprice;
                                            }
                                        }
                                    }

                                    // Setup item description
                                    if(storeItem.StoreItemDescriptions != null && storeItem.StoreItemDescriptions.Any())
                                    {
                                        foreach(var description in storeItem.StoreItemDescriptions)
                                        {
                                            // Descriptions follow the same rule: only a
                                            // description already stored for that country is
                                            // overwritten.
                                            var newDescription = entities.varubeskrivningartiklarbutik.FirstOrDefault(d => d.artiklarkunderid == currentItem.id
                                                && d.land == description.LandId);

                                            if(newDescription != null)
                                            {
                                                newDescription.varubeskrivning = description.Description;
                                            }
                                        }
                                    }

                                    // Setup item storage amount
                                    if(storeItem.StoreItemStorageAmounts != null && storeItem.StoreItemStorageAmounts.Any())
                                    {
                                        foreach(var storage in storeItem.StoreItemStorageAmounts)
                                        {
                                            // Every incoming amount is written to the item's first
                                            // storage row, so when several amounts are sent the
                                            // last one wins.
                                            if(currentItem.lagersaldoartiklarbutik.FirstOrDefault() != null)
                                            {
                                                currentItem.lagersaldoartiklarbutik.FirstOrDefault().lagersaldo = storage.Amount;
                                            }
                                            else
                                            {
                                                // With no storage row yet, one is created on the
                                                // first storage spot of the store that the item's
                                                // group belongs to.
                                                var newStorage = new lagersaldoartiklarbutik
                                                {
                                                    lagerplatsid = currentItem.varugrupperbutik.butikregister.lagerplatser.FirstOrDefault().id,
                                                    artiklarbutik = currentItem,
                                                    lagersaldo = storage.Amount,
                                                };

                                                entities.lagersaldoartiklarbutik.Add(newStorage);
                                            }
                                        }
                                    }

                                    if(storeItem.Deliveries != null && storeItem.Deliveries.Any())
                                    {
                                        foreach(var delivery in storeItem.Deliveries)
                                        {
                                            // Deliveries are matched by pckassaid across all items
                                            // of the store, not only this one, so a match from
                                            // another item is moved to this item below.
                                            var newDelivery = entities.artiklarbutikinleverans.FirstOrDefault(l =>l.pckassaid == delivery.PCKassaId 
                                                && l.artiklarbutik.varugrupperbutik.butikregister.id == storeId);

                                            if(newDelivery != null)
                                            {
                                                newDelivery.pckassaid = delivery.PCKassaId;
                                                // Reassigns the delivery to the current item,
                                                // replacing whichever item it was found under.
                                                newDelivery.artiklarbutik = currentItem;
                                                newDelivery.datum = delivery.Date;
                                                newDelivery.antal = delivery.Amount;
                                                newDelivery.inpris = delivery.BuyPrice;
                                                newDelivery.sign = delivery.Clerk;
                                                newDelivery.frifalt1 = delivery.Extra1;
                                                newDelivery.frifalt2 = delivery.Extra2;
                                                newDelivery.frifalt3 = delivery.Extra3;
                                            }
                                            else
                                            {
                                                var newStorageDelivery = new artiklarbutikinleverans
                                                {
                                                    pckassaid = delivery.PCKassaId,
                                                    artiklarbutik = currentItem,
                                                    datum = delivery.Date,
                                                    antal = delivery.Amount,
                                                    inpris = delivery.BuyPrice,
                                                    sign = delivery.Clerk,
                                                    frifalt1 = delivery.Extra1,
                                                    frifalt2 = delivery.Extra2,
                                                    frifalt3 = delivery.Extra3,
                                                };

                                                entities.artiklarbutikinleverans.Add(newStorageDelivery);
                                            }
                                        }
                                    }
                                }
                                catch(Exception e)
                                {
                                    ErrorHelper.SaveExceptionToServer(e, storeId);
                                    DatabaseHelper.DiscardChanges(entities);
                                    continue;
                                }

                                // Counted before the save for the same reason as createdCounter
                                // above.
                                updatedCounter++;
                                updatedOld = true;
                            }

                            // Saving after each item keeps one item's failure from rolling back
                            // the items already saved.
                            try
                            {
                                entities.SaveChanges();

                                createdNew = false;
                                updatedOld = false;
                            }
                            catch(Exception entityEx)
                            {
                                ErrorHelper.SaveExceptionToServer(entityEx, storeId);
                                // The failed item's pending rows are reset so the next item's
                                // SaveChanges does not try them again.
                                DatabaseHelper.DiscardChanges(entities);

                                errorCounter++;

                                // The flags turn the early create or update count into a failure.
                                // For example, null, new, new, update, update with only the last
                                // save failing gives 1 ignored, 1 updated, 2 created.
                                if(createdNew)
                                {
                                    createdCounter--;
                                }

                                if(updatedOld)
                                {
                                    updatedCounter--;
                                }
                            }
                        }

                    }
                }                
            }
            else
            {
                // Only a null list ends up here. An empty list goes through the loop and returns
                // 200.
                return Request.CreateResponse(HttpStatusCode.NotAcceptable, "List does not contain any items.");
            }


            // The ignored count is errorCounter, so it reports failed saves only, not the items
            // skipped by the checks above.
            return Request.CreateResponse(HttpStatusCode.OK, string.Format("Storeitems Syncronized ({0} ignored, {1} updated, {2} created)", errorCounter, updatedCounter, createdCounter)); ;
        }
    }
}
