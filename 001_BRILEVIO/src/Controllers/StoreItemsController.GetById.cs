/*
 * Serves an authenticated HTTP GET that loads one store article by id and maps it into a StoreItem
 * model, along with its prices, descriptions, stock per storage place, department, department
 * names and VAT rates. The country used for filtering comes from the article's department, through
 * its store and region. With alldetails false, each per-country collection holds at most the one
 * entry for that country; with true, it holds every entry. Where nothing matches, most collections
 * are set to null rather than left empty. An unknown id gets a 404 with a text message instead of
 * the model.
 */
using System;
using System.Collections.Generic;
using System.Data;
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
        /// Web API runs the authorization filter before the action, so an unauthenticated caller
        /// never reaches the database code below.
        /// </summary>
        [Authorize]
        public HttpResponseMessage GetById(int id, bool alldetails = false)
        {
            // Every read, including related rows reached through navigation properties, happens
            // inside this using block, so the context is still open whenever one of them is
            // loaded.
            using (var context = new FENNENOREntities())
            {
                // Nothing is saved here, so automatic change detection is switched off to skip its
                // bookkeeping on each query and navigation access.
                context.Configuration.AutoDetectChangesEnabled = false;
                // FirstOrDefault returns null when no article has this id, which sends control
                // past the mapping block to the 404 response.
                var item = context.artiklarbutik.Where(i => i.id == id).FirstOrDefault();
                if (item != null)
                {
                    // The country id that every single-country filter below compares against. It
                    // needs the article's department, the department's store and the store's
                    // region to exist, because a null link anywhere in this chain throws before
                    // any mapping happens.
                    var landid = item.varugrupperbutik.butikregister.region.land;
                    StoreItem storeItem = new StoreItem();
                    StoreDepartment sd = new StoreDepartment();
                    // The alldetails branch appends to this list, so it must exist before that
                    // loop. The single-country branch creates its own list or replaces it with
                    // null.
                    storeItem.StoreItemPrices = new List<StoreItemPrice>();
                    storeItem.Barcode = item.streckkod;
                    if (!alldetails)
                    {
                        // Keeps only the first price row whose landid equals the store's country.
                        // For example, with price rows for lands 1 and 2 and a store in land 2,
                        // only the land-2 row is mapped. With no land-2 row, StoreItemPrices
                        // becomes null.
                        var priceList =
                            item.prislistaartiklarbutik.Where(
                                p => p.landid == landid)
                                .FirstOrDefault();
                        if (priceList != null)
                        {
                            storeItem.StoreItemPrices = new List<StoreItemPrice>();
                            StoreItemPrice sip = new StoreItemPrice();
                            sip.BuyPrice = Convert.ToDecimal(priceList.inpris);
                            sip.Sellprice = priceList.utpris;
                            sip.LandId = priceList.landid;
                            sip.Id = priceList.id;
                            storeItem.StoreItemPrices.Add(sip);
                        }
                        else
                        {
                            storeItem.StoreItemPrices = null;
                        }
                    }
                    else
                    {
                        // Every price row of the article is mapped, whatever its country. If the
                        // article has none, the list is replaced by null so the caller sees no
                        // prices rather than an empty list.
                        var priceList = item.prislistaartiklarbutik.ToList();
                        if (priceList.Any())
                        {
                            foreach (prislistaartiklarbutik pri in priceList)
                            {
                                StoreItemPrice sip = new StoreItemPrice();
                                sip.BuyPrice = Convert.ToDecimal(pri.inpris);
                                sip.Sellprice = pri.utpris;
                                sip.LandId = pri.landid;
                                sip.Id = pri.id;
                                storeItem.StoreItemPrices.Add(sip);
                            }
                        }
                        else
                        {
                            storeItem.StoreItemPrices = null;
                        }
                    }
                    storeItem.CatalogNumber = item.katalognr;
                    // The same pattern as the prices: one description for the store's country, or
                    // all of them, with null when nothing is found.
                    storeItem.StoreItemDescriptions = new List<StoreItemDescription>();
                    if (!alldetails)
                    {
                        // Descriptions store their country in the land column, which is compared
                        // with the same landid used for the prices.
                        var description = item.varubeskrivningartiklarbutik.Where(v => v.land == landid).FirstOrDefault();
                        if (description != null)
                        {
                            StoreItemDescription sid = new StoreItemDescription();
                            sid.Description = description.varubeskrivning;
                            sid.Id = description.id;
                            sid.LandId = description.land;
                            storeItem.StoreItemDescriptions.Add(sid);
                        }
                        else
                        {
                            storeItem.StoreItemDescriptions = null;
                        }
                    }
                    else
                    {
                        var description = item.varubeskrivningartiklarbutik.ToList();
                        if (description.Any())
                        {
                            foreach (var d in description)
                            {
                                StoreItemDescription sid = new StoreItemDescription();
                                sid.Description = d.varubeskrivning;
                                sid.Id = d.id;
                                sid.LandId = d.land;
                                storeItem.StoreItemDescriptions.Add(sid);
                            }
                        }
                        else
                        {
                            storeItem.StoreItemDescriptions = null;
                        }
                    }
                    
                    storeItem.Extra1 = item.frifalt1;
                    storeItem.Extra2 = item.frifalt2;
                    storeItem.Extra3 = item.frifalt3;
                    storeItem.Extra4 = item.frifalt4;
                    storeItem.Extra5 = item.frifalt5;
                    storeItem.Extra6 = item.frifalt6;
                    storeItem.Extra7 = item.frifalt7;
                    storeItem.Extra8 = item.frifalt8;
                    storeItem.Extra9 = item.frifalt9;
                    storeItem.Extra10 = item.frifalt10;
                    storeItem.Extra11 = item.frifalt11;
                    storeItem.Extra12 = item.frifalt12;
                    storeItem.Id = item.id;
                    storeItem.ItemId = item.varukod;
                    storeItem.ItemNumber = item.artikelnr;
                    // Unit is built from the related unit row with no null check, so an article
                    // without a unit throws here.
                    storeItem.Unit = new Unit
                    {
                        Id = item.enheter.id,
                        Type = item.enheter.typ
                    };
                    List<StoreItemStorageAmount> storageAmounts = new List<StoreItemStorageAmount>();
                    // Stock rows are looked up by article id through a separate query on the
                    // context, not through a navigation property. Any and the foreach each run
                    // this query against the database.
                    var amounts = context.lagersaldoartiklarbutik.Where(s => s.artiklarkunderid == item.id);
                    if (amounts.Any())
                    {
                        foreach (var amount in amounts)
                        {
                            StoreItemStorageAmount sisa = new StoreItemStorageAmount();
                            sisa.Amount = amount.lagersaldo;
                            sisa.Id = amount.id;
                            StorageSpot ss = new StorageSpot();
                            // Each stock row must have a related storage place, whose customer id,
                            // name and id are copied into the nested StorageSpot.
                            ss.CustomerId = amount.lagerplatser.kundregisterid;
                            ss.Description = amount.lagerplatser.benämning;
                            ss.Id = amount.lagerplatser.id;
                            sisa.StorageSpot = ss;
                            storageAmounts.Add(sisa);
                        }
                    }
                    else
                    {
                        // An article with no stock rows gets null here, not an empty list.
                        storageAmounts = null;
                    }
                    storeItem.StoreItemStorageAmounts = storageAmounts;
                    // Supplier is always returned as null by this action.
                    storeItem.Supplier = null;
                    // Only the value 1 marks the article as deleted; 0 or any other value gives
                    // false.
                    storeItem.Deleted = item.borttagen == 1 ? true : false;
                    sd.Account = item.varugrupperbutik.konto;
                    sd.StoreId = item.varugrupperbutik.kundid;
                    sd.Id = item.varugrupperbutik.id;
                    sd.IncomeAccount = item.varugrupperbutik.ikonto;
                    if (!alldetails)
                    {
                        sd.StoreDepartmentNames = new List<StoreDepartmentName>();
                        StoreDepartmentName sdn = new StoreDepartmentName();
                        // In single-country mode, the department name is taken from the
                        // department's own name rows, filtered on the store's country.
                        var name =
                            item.varugrupperbutik.benamningvarugrupperbutik.Where(
                                bvb =>
                                 bvb.land == landid)
                                .FirstOrDefault();
                        if (name != null)
                        {
                            sdn.Id = name.id;
                            sdn.LandId = name.land;
                            sdn.Name = name.benamning;
                            sd.StoreDepartmentNames.Add(sdn);
                        }
                        else
                        {
                            sd.StoreDepartmentNames = null;
                        }
                    }
                    else
                    {
                        sd.StoreDepartmentNames = new List<StoreDepartmentName>();
                        // In alldetails mode, names are queried from the context by the article's
                        // varugrupp value rather than read through the department navigation
                        // property. The result is null when the query finds no row.
                        var names = context.benamningvarugrupperbutik.Where(nam => nam.varugrupperkundid == item.varugrupp);
                        if (names.Any())
                        {
                            foreach (var nam in names)
                            {
                                StoreDepartmentName sdn = new StoreDepartmentName();
                                sdn.Id = nam.id;
                                sdn.LandId = nam.land;
                                sdn.Name = nam.benamning;
                                sd.StoreDepartmentNames.Add(sdn);
                            }
                        }
                        else
                        {
                            sd.StoreDepartmentNames = null;
                        }
                    }
                    // Sales is true only when forsaljning equals exactly 1.
                    if (item.varugrupperbutik.forsaljning == 1)
                    {
                        sd.Sales = true;
                    }
                    else
                    {
                        sd.Sales = false;
                    }
                    sd.SalesAccount = item.varugrupperbutik.fkonto;
                    sd.SpcsAccount = item.varugrupperbutik.spcskonto;
                    if (!alldetails)
                    {
                        List<StoreDepartmentVat> sdv = new List<StoreDepartmentVat>();
                        // Picks the department's VAT link whose VAT rate belongs to the store's
                        // country. The rate id, country and value come from the related moms row.
                        // With no match, StoreDepartmentVats is set to null.
                        var vat =
                            context.varugrupperbutikmoms.Where(
                                v => v.varugruppkunderid == item.varugrupperbutik.id && v.moms.landid == landid)
                                .FirstOrDefault();
                        if (vat != null)
                        {
                            Vat v = new Vat();
                            StoreDepartmentVat vb = new StoreDepartmentVat();
                            vb.Id = vat.id;
                            v.Id = vat.moms.id;
                            v.LandId = vat.moms.landid;
                            v.VatValue = vat.moms.moms1;
                            vb.Vat = v;
                            sdv.Add(vb);
                        }
                        else
                        {
                            sdv = null;
                        }
                        sd.StoreDepartmentVats = sdv;
                    }
                    else
                    {
                        // Loads every VAT link of the department regardless of country. When there
                        // are none, StoreDepartmentVats is not assigned in this branch and keeps
                        // whatever value the model starts with.
                        var vats = context.varugrupperbutikmoms.Where(v => v.varugruppkunderid == item.varugrupperbutik.id).ToList();
                        if (vats.Any())
                        {
                            List<StoreDepartmentVat> sdv = new List<StoreDepartmentVat>();
                            foreach (var vat in vats)
                            {
                                Vat v = new Vat();
                                StoreDepartmentVat vb = new StoreDepartmentVat();
                                vb.Id = vat.id;
                                v.Id = vat.moms.id;
                                v.LandId = vat.moms.landid;
                                v.VatValue = vat.moms.moms1;
                                vb.Vat = v;
                                sdv.Add(vb);
                            }
                            sd.StoreDepartmentVats = sdv;
                        }
                    }
                    // Rebuilds StoreDepartmentVats under the same alldetails choice. Whatever the
                    // block above assigned is replaced by this result.
                    if (!alldetails)
                    {
                        List<StoreDepartmentVat> sdv = new List<StoreDepartmentVat>();
                        var vat = context.varugrupperbutikmoms.Where(v => v.varugruppkunderid == item.varugrupperbutik.id && v.moms.landid == landid).FirstOrDefault();
                        if (vat != null)
                        {
                            Vat v = new Vat();
                            StoreDepartmentVat vb = new StoreDepartmentVat();
                            vb.Id = vat.id;
                            v.Id = vat.moms.id;
                            v.LandId = vat.moms.landid;
                            v.VatValue = vat.moms.moms1;
                            vb.Vat = v;
                            sdv.Add(vb);
                        }
                        else
                        {
                            sdv = null;
                        }
                        sd.StoreDepartmentVats = sdv;
                    }
                    else
                    {
                        // In alldetails mode this again maps each VAT link of the department into
                        // a fresh list. Nothing is assigned when the department has no VAT rows.
                        var vats = context.varugrupperbutikmoms.Where(v => v.varugruppkunderid == item.varugrupperbutik.id).ToList();
                        if (vats.Any())
                        {
                            List<StoreDepartmentVat> sdv = new List<StoreDepartmentVat>();
                            foreach (var vat in vats)
                            {
                                Vat v = new Vat();
                                StoreDepartmentVat vb = new StoreDepartmentVat();
                                vb.Id = vat.id;
                                v.Id = vat.moms.id;
                                v.LandId = vat.moms.landid;
                                v.VatValue = vat.moms.moms1;
                                vb.Vat = v;
                                sdv.Add(vb);
                            }
                            sd.StoreDepartmentVats = sdv;
                        }
                    }
                    // Vmb is set true only when the department's vmb value equals 1; every other
                    // value gives false.
                    if (item.varugrupperbutik.vmb == 1 && item.varugrupperbutik.vmb != null)
                    {
                        sd.Vmb = true;
                    }
                    else
                    {
                        sd.Vmb = false;
                    }
                    // The department model is attached only after its names, VAT entries and flags
                    // are all filled in.
                    storeItem.StoreDepartment = sd;
                    // The finished model goes back with status 200 and is serialized by Web API's
                    // content negotiation.
                    return Request.CreateResponse(HttpStatusCode.OK, storeItem);
                }

                // Reached only when no article matched the id. The response body is this plain
                // message rather than a StoreItem.
                var message = string.Format("StoreItem with id = {0} not found", id);
                return Request.CreateResponse(HttpStatusCode.NotFound, message);
            }
        }
    }
}
