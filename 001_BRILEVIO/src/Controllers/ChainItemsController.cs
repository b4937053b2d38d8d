/*
 * Exposes the chain item catalogue to stores and to the chain. A store pulls the items scheduled
 * for it with Get and marks each one fetched with CheckIn; Get compares the fetched time written
 * by CheckIn against the scheduled time, so the two calls form a fetch-then-acknowledge cycle. A
 * single row of ignore flags is read and written through GetIgnoreAttribute and
 * PostIgnoreAttribute, and Get passes it to ChainItemHelper when shaping items. Post imports a
 * batch, creating or overwriting items one by one on a shared context and reporting the counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRILEVIO.Controllers.IgnoreAttribute;
using BRILEVIO.Entities;
using BRILEVIO.Models;
using BRILEVIO.Models.Items;
using Artikelregion = BRILEVIO.Entities.artiklarregion;
using Ignoreraattribut = BRILEVIO.Entities.artiklarregion_ignoreraattribut;
using Leverantorer = BRILEVIO.Entities.leverantorerregion;
using BRILEVIO.Controllers.HelpClasses;

namespace BRILEVIO.Controllers
{
    public class ChainItemsController : ApiController
    {
        private const int MaxItemNumber = 999999;

        [Authorize]
        public HttpResponseMessage GetIgnoreAttribute()
        {
            using (var ne = new FENNENOREntities())
            {
                // Only the first row is read, so the table is treated as a single settings row.
                // Columns stored as null read as false.
                var chainItemIgnoreAttribute = (from a in ne.artiklarregion_ignoreraattribut
                    select new ChainItemIgnoreAttribute
                    {
                        Id = a.id,
                        Description = a.varubeskrivning ?? false,
                        Barcode = a.streckkod ?? false,
                        CatalogueNo = a.katalognr ?? false,
                        Supplier = a.leverantor ?? false,
                        BuyPrice = a.inpris ?? false,
                        ExtraFields = a.frifalt ?? false,
                        IgnoreExisting = a.ignorerabefintlig ?? false
                    }).FirstOrDefault();

                if (chainItemIgnoreAttribute != null)
                    return Request.CreateResponse(HttpStatusCode.OK, chainItemIgnoreAttribute);

                // With no settings row yet, an all-false object with Id -1 is still returned with
                // 200, so callers get a usable set of flags in both cases.
                return Request.CreateResponse(HttpStatusCode.OK,
                    new ChainItemIgnoreAttribute
                    {
                        Id = -1,
                        Description = false,
                        Barcode = false,
                        CatalogueNo = false,
                        Supplier = false,
                        BuyPrice = false,
                        ExtraFields = false,
                        IgnoreExisting = false
                    });
            }
        }

        [Authorize]
        public HttpResponseMessage GetIgnoreAttributeChainItemImport()
        {
            return Request.CreateResponse(HttpStatusCode.OK,
                    IgnoreAttributeChainItemImportHelper.Get());
        }

        /// <summary>
        /// The chain items a store is to fetch: those scheduled for it after lastUpdate, up to now,
        /// that it has not checked in since, in the store's view (its region's names and prices,
        /// without the ignored fields).
        /// </summary>
        [Authorize]
        public HttpResponseMessage Get(int storeId, DateTime lastUpdate)
        {
            using (var ne = new FENNENOREntities())
            {
                // butik is null when storeId matches no store, and it is passed on to
                // ChainItemHelper as is.
                var butik = ne.butikregister.FirstOrDefault(b => b.id == storeId);
                var ignoreraattribut = ne.artiklarregion_ignoreraattribut.FirstOrDefault();
                var now = DateTime.UtcNow;
                // A link row qualifies when its scheduled time is after lastUpdate, not in the
                // future, and the store has not fetched since it was scheduled. Example with
                // lastUpdate 10:00 and now 11:00: a link scheduled at 10:30 and fetched at 10:15
                // is returned; fetched at 10:45 it is not; one scheduled at 11:30 waits for a
                // later call. schemalagd is compared with UTC now. Rows are materialised before
                // the helper runs, and items it maps to null are dropped.
                var chainItems = ne.artiklarregion
                    .Where(a => a.artiklarregion_butikregister.Any(s => s.butikregisterid == storeId && s.schemalagd > lastUpdate
                                && s.schemalagd <= now && (s.hamtad == null || s.hamtad < s.schemalagd)))
                    .ToList()
                    .Select(a => ChainItemHelper.GetChainItemForStore(a, butik, ignoreraattribut))
                    .Where(c => c != null)
                    .ToList();

                return Request.CreateResponse(HttpStatusCode.OK, chainItems);
            }
        }

        [HttpGet]
        [Authorize]
        public HttpResponseMessage CheckIn(int id, int storeId)
        {
            using (FENNENOREntities ne = new FENNENOREntities())
            {
                artiklarregion_butikregister artiklarregion_butikregister = ne.artiklarregion_butikregister.Where(s => s.artiklarregionid == id && s.butikregisterid == storeId).FirstOrDefault();

                if (artiklarregion_butikregister == null)
                {
                    return Request.CreateResponse(HttpStatusCode.NotFound);
                }

                // Setting hamtad to now makes it no earlier than schemalagd, so Get stops
                // returning this item for the store until the link is scheduled again at a later
                // time.
                artiklarregion_butikregister.hamtad = DateTime.UtcNow;
                ne.SaveChanges();

                return Request.CreateResponse(HttpStatusCode.OK);

            }
        }

        [Authorize]
        public HttpResponseMessage PostIgnoreAttribute(ChainItemIgnoreAttribute chainItemIgnoreAttribute)
        {
            using (var ne = new FENNENOREntities())
            {
                // The single settings row is overwritten if it exists and inserted otherwise.
                // Either way, every flag is replaced by the posted value.
                Ignoreraattribut ignoreattribute = ne.artiklarregion_ignoreraattribut.Select(a => a).FirstOrDefault();
                if (ignoreattribute != null)
                {
                    ignoreattribute.varubeskrivning = chainItemIgnoreAttribute.Description;
                    ignoreattribute.streckkod = chainItemIgnoreAttribute.Barcode;
                    ignoreattribute.katalognr = chainItemIgnoreAttribute.CatalogueNo;
                    ignoreattribute.leverantor = chainItemIgnoreAttribute.Supplier;
                    ignoreattribute.inpris = chainItemIgnoreAttribute.BuyPrice;
                    ignoreattribute.frifalt = chainItemIgnoreAttribute.ExtraFields;
                    ignoreattribute.ignorerabefintlig = chainItemIgnoreAttribute.IgnoreExisting;
                    ne.SaveChanges();
                }
                else
                {
                    Ignoreraattribut newignoreattribute = new Ignoreraattribut
                    {
                        varubeskrivning = chainItemIgnoreAttribute.Description,
                        streckkod = chainItemIgnoreAttribute.Barcode,
                        katalognr = chainItemIgnoreAttribute.CatalogueNo,
                        leverantor = chainItemIgnoreAttribute.Supplier,
                        inpris = chainItemIgnoreAttribute.BuyPrice,
                        frifalt = chainItemIgnoreAttribute.ExtraFields,
                        ignorerabefintlig = chainItemIgnoreAttribute.IgnoreExisting
                    };
                    ne.artiklarregion_ignoreraattribut.Add(newignoreattribute);
                    ne.SaveChanges();
                }
                
            }
            return Request.CreateResponse(HttpStatusCode.OK, "");
        }

        [Authorize]
        public HttpResponseMessage PostIgnoreAttributeChainItemImport(IgnoreAttributeChainItemImport ignoreAttributeChainItemImport)
        {
            IgnoreAttributeChainItemImportHelper.Post(ignoreAttributeChainItemImport);
            return Request.CreateResponse(HttpStatusCode.OK, "");
        }

        [Authorize]
        public HttpResponseMessage Post(IEnumerable<ChainItem> chainItems)
        {
            // These counters feed the summary message, and each posted item adds to exactly one of
            // them.
            int itemsOverwrittenNumber = 0;
            int itemsCreatedNumber = 0;
            int itemsFailed = 0;

            using (var ne = new FENNENOREntities())
            {
                // All items share one context and each is saved on its own, so a failing item does
                // not undo the items saved before it.
                foreach (var item in chainItems)
                {
                    // An Id of -1 marks an item to create. Any other Id means an existing item,
                    // found by its item number.
                    if (item.Id == -1)
                    {
                        try
                        {
                            ChainItemHelper.AddChainItem(item, ne);
                            ne.SaveChanges();
                            itemsCreatedNumber++;
                        }
                        catch (Exception)
                        {
                            // The failed item's pending changes are dropped so the next item's
                            // SaveChanges does not try to write them again.
                            DatabaseHelper.DiscardChanges(ne);
                            itemsFailed++;
                        }

                        continue;
                    }

                    // Item numbers are compared after trimming both sides, so "1001 " matches
                    // "1001". FirstOrDefault takes the first row if several match.
                    Artikelregion existingItem = ne.artiklarregion.Where(c => c.artikelnr.Trim() == item.ItemNumber.Trim()).FirstOrDefault();
                    if (existingItem != null)
                    {
                        try
                        {
                            // A newly constructed IgnoreAttributeChainItemImport is passed, not
                            // the one kept by IgnoreAttributeChainItemImportHelper.
                            ChainItemHelper.UpdateChainItem(existingItem, item, ne, new IgnoreAttributeChainItemImport());
                            ne.SaveChanges();
                            itemsOverwrittenNumber++;
                        }
                        catch (Exception)
                        {                            
                            itemsFailed++;
                        }
                    }
                    else
                    {
                        // An item whose number is unknown is counted as failed and is not created.
                        itemsFailed++;
                    }
                }
            }

            // Only a batch where nothing was created or overwritten gets 400. For example, 0
            // created, 0 overwritten and 3 failed gives "ChainItems not synchronized, 3 failed.",
            // while 1 overwritten and 2 failed gives 200. An empty batch also gets 400.
            if (itemsCreatedNumber <= 0 && itemsOverwrittenNumber <= 0)
                return Request.CreateResponse(HttpStatusCode.BadRequest,
                    "ChainItems not synchronized, " + itemsFailed + " failed.");

            return Request.CreateResponse(HttpStatusCode.OK,
                "ChainItems synchronized, " + itemsOverwrittenNumber + " overwritten, " + itemsCreatedNumber +
                " created and " + itemsFailed + " failed.");
        }

        /// <summary>
        /// Replaces only the first ordinal match of search and returns text unchanged when there is
        /// none, so ("a-b-c", "-", "+") gives "a+b-c". An empty search matches at position 0, so
        /// the replacement is prepended.
        /// </summary>
        public string ReplaceFirst(string text, string search, string replace)
        {
            int pos = text.IndexOf(search, StringComparison.Ordinal);
            if (pos < 0)
            {
                return text;
            }
            return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
        }
    }
}
