/*
 * Answers an authorized request for the non-deleted items of one department belonging to one
 * customer, building each response item from the entity row and its related price, description,
 * unit, storage, department-name and VAT rows. The customer's region land id selects which related
 * rows are returned. When alldetails is false, only the first price, description, department name
 * and VAT row for that land are kept. When it is true, every related row is kept regardless of
 * land. All reads go through one context that stays open until the list of model objects is
 * complete, and an unknown customer or an empty department each gives a 404 with its own message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRILEVIO.App_Start;
using BRILEVIO.Entities;
using BRILEVIO.Models;
using ItemStorageSpot = BRILEVIO.Models.StorageSpot;
using Unit = BRILEVIO.Models.Unit;

namespace BRILEVIO.Controllers
{
    public partial class StoreItemsController : ApiController
    {
        /// <summary>
        /// Gets a list of all items in a store-department belonging to a store
        /// </summary>
        /// <param name="customerid">Id of the customer/store</param>
        /// <param name="storedepartmentid">Id of the department you want to get all items for</param>
        /// <param name="alldetails">bool indicating whether or not you want more details in case of multiple languages</param>
        /// <returns>Success 200 with a list of items / Not found 404</returns>
        [Authorize]
        public HttpResponseMessage GetByDepartmentId(int customerid, int storedepartmentid, bool alldetails = false)
        {
            // The context is disposed when the using block ends, on every return path, so all
            // reads of navigation properties must finish before the response list is returned; the
            // response holds only the newly built model objects.
            using (var ctx = new FENNENOREntities())
            {
                // The customer is matched on id alone; a missing row leads to the "No Store" 404
                // further down.
                var cust = ctx.butikregister.FirstOrDefault(reg => reg.id == customerid);
                if (cust != null)
                {

                    // An item is returned only if its department belongs to this customer, has the
                    // requested id and the item is not marked deleted (borttagen == 0), so a
                    // department id owned by another customer also yields the 404 below.
                    var items = ctx.artiklarbutik.Where(itm => (itm.varugrupperbutik.kundid == cust.id) && (itm.borttagen == 0) && (itm.varugrupperbutik.id == storedepartmentid));
                    // Any() sends its own query, and the foreach below runs the query again to
                    // read the rows.
                    if (items.Any())
                    {
                        // This land id drives every alldetails == false filter below. For example,
                        // with land 2 and an item priced for lands 1 and 2, the item carries only
                        // the land-2 price; with alldetails it carries both.
                        int landid = cust.region.land;
                        var departments = new List<StoreItem>();
                        foreach (var citm in items)
                        {
                            var storeItem = new StoreItem();
                            var dep = new StoreDepartment();

                            // Both lists start empty so the alldetails branches can append to
                            // them; a branch that finds nothing replaces the list with null.
                            storeItem.StoreItemDescriptions = new List<StoreItemDescription>();
                            storeItem.StoreItemPrices = new List<StoreItemPrice>();
                            storeItem.Barcode = citm.streckkod;
                            if (!alldetails)
                            {
                                // When several price rows share the land id, FirstOrDefault keeps
                                // only one of them.
                                var price = citm.prislistaartiklarbutik.Where(v => v.landid == landid).FirstOrDefault();
                                if (price != null)
                                {
                                    storeItem.StoreItemPrices = new List<StoreItemPrice>();
                                    var itmPrice = new StoreItemPrice();
                                    // inpris is passed through Convert.ToDecimal before it is
                                    // stored as BuyPrice, while utpris is assigned as is.
                                    itmPrice.BuyPrice = Convert.ToDecimal(price.inpris);
                                    itmPrice.Sellprice = price.utpris;
                                    itmPrice.LandId = price.landid;
                                    itmPrice.Id = price.id;
                                    storeItem.StoreItemPrices.Add(itmPrice);
                                }
                                else
                                {
                                    // Clients get null, not an empty list, when the item has no
                                    // price for the customer's land.
                                    storeItem.StoreItemPrices = null;
                                }
                            }
                            else
                            {
                                // In the full-detail case every price row of the item is returned,
                                // one StoreItemPrice per row, whatever its land.
                                var prices = citm.prislistaartiklarbutik.ToList();
                                if (prices.Any())
                                {
                                    foreach (var p in prices)
                                    {
                                        var itmPrice = new StoreItemPrice();
                                        itmPrice.BuyPrice = Convert.ToDecimal(p.inpris);
                                        itmPrice.Sellprice = p.utpris;
                                        itmPrice.LandId = p.landid;
                                        itmPrice.Id = p.id;
                                        storeItem.StoreItemPrices.Add(itmPrice);
                                    }
                                }
                                else
                                {
                                    storeItem.StoreItemPrices = null;
                                }
                            }

                            storeItem.CatalogNumber = citm.katalognr;
                            if (!alldetails)
                            {
                                // The description is chosen the same way as the price, by matching
                                // land against the customer's land id.
                                var desc = citm.varubeskrivningartiklarbutik.Where(v => v.land == landid).FirstOrDefault();
                                if (desc != null)
                                {
                                    var itemDesc = new StoreItemDescription();
                                    itemDesc.Description = desc.varubeskrivning;
                                    itemDesc.Id = desc.id;
                                    itemDesc.LandId = desc.land;
                                    storeItem.StoreItemDescriptions.Add(itemDesc);
                                }
                                else
                                {
                                    storeItem.StoreItemDescriptions = null;
                                }

                            }
                            else
                            {
                                // All description rows of the item are materialised and mapped,
                                // one StoreItemDescription each.
                                var desc = citm.varubeskrivningartiklarbutik.ToList();
                                if (desc.Any())
                                {
                                    foreach (var descr in desc)
                                    {
                                        var itemDesc = new StoreItemDescription();
                                        itemDesc.Description = descr.varubeskrivning;
                                        itemDesc.Id = descr.id;
                                        itemDesc.LandId = descr.land;
                                        storeItem.StoreItemDescriptions.Add(itemDesc);
                                    }
                                }
                                else
                                {
                                    storeItem.StoreItemDescriptions = null;
                                }
                            }
                            // The unit is read through the item's enheter navigation; only its id
                            // and typ are copied.
                            storeItem.Unit = new Unit { Id = citm.enheter.id, Type = citm.enheter.typ };
                            storeItem.Extra1 = citm.frifalt1;
                            storeItem.Extra2 = citm.frifalt2;
                            storeItem.Extra3 = citm.frifalt3;
                            storeItem.Extra4 = citm.frifalt4;
                            storeItem.Extra5 = citm.frifalt5;
                            storeItem.Extra6 = citm.frifalt6;
                            storeItem.Extra7 = citm.frifalt7;
                            storeItem.Extra8 = citm.frifalt8;
                            storeItem.Extra9 = citm.frifalt9;
                            storeItem.Extra10 = citm.frifalt10;
                            storeItem.Extra11 = citm.frifalt11;
                            storeItem.Extra12 = citm.frifalt12;
                            storeItem.Id = citm.id;
                            storeItem.ItemId = citm.varukod;
                            storeItem.ItemNumber = citm.artikelnr;
                            storeItem.Unit = new Unit { Id = citm.enheter.id, Type = citm.enheter.typ };

                            var storageAmounts = new List<StoreItemStorageAmount>();
                            // Storage balances are queried per item and limited to storage spots
                            // whose kundregisterid equals the requested customer, so balances held
                            // for other customers are not returned.
                            var lager = ctx.lagersaldoartiklarbutik.Where(s => s.artiklarkunderid == citm.id && s.lagerplatser.kundregisterid == customerid);
                            if (lager.Any())
                            {
                                foreach (var s in lager)
                                {
                                    // Each balance row becomes one StoreItemStorageAmount carrying
                                    // the amount and a StorageSpot built from the linked
                                    // lagerplatser row.
                                    var itmstorageAmount = new StoreItemStorageAmount();
                                    itmstorageAmount.Amount = s.lagersaldo;
                                    itmstorageAmount.Id = s.id;
                                    var itmStoreSpot = new ItemStorageSpot();
                                    itmStoreSpot.CustomerId = s.lagerplatser.kundregisterid;
                                    itmStoreSpot.Description = s.lagerplatser.benämning;
                                    itmStoreSpot.Id = s.lagerplatser.id;
                                    itmstorageAmount.StorageSpot = itmStoreSpot;
                                    storageAmounts.Add(itmstorageAmount);
                                }
                            }
                            else
                            {
                                // An item without balances at this customer's spots gets null
                                // rather than an empty list.
                                storageAmounts = null;
                            }
                            storeItem.StoreItemStorageAmounts = storageAmounts;

                            // Supplier is always sent as null from this action.
                            storeItem.Supplier = null;
                            // The department details are copied from the item's own
                            // varugrupperbutik row, so every item in the response carries its own
                            // copy of the same department.
                            dep.Account = citm.varugrupperbutik.konto;
                            dep.StoreId = citm.varugrupperbutik.kundid;
                            dep.GroupId = citm.varugrupperbutik.gruppid;
                            dep.Id = citm.varugrupperbutik.id;
                            dep.IncomeAccount = citm.varugrupperbutik.ikonto;

                            if (!alldetails)
                            {

                                // Only the department name for the customer's land is kept;
                                // without one, StoreDepartmentNames is null.
                                dep.StoreDepartmentNames = new List<StoreDepartmentName>();
                                var name = new StoreDepartmentName();
                                var nameNotAll = citm.varugrupperbutik.benamningvarugrupperbutik.Where(nam => nam.land == landid).FirstOrDefault();
                                if (nameNotAll != null)
                                {
                                    name.Id = nameNotAll.id;
                                    name.LandId = nameNotAll.land;
                                    name.Name = nameNotAll.benamning;
                                    dep.StoreDepartmentNames.Add(name);
                                }
                                else
                                {
                                    dep.StoreDepartmentNames = null;
                                }

                            }
                            else
                            {
                                dep.StoreDepartmentNames = new List<StoreDepartmentName>();
                                // In the full-detail case names are read with a separate query on
                                // varugrupperkundid equal to the item's varugrupp, returning names
                                // for every land.
                                var names = ctx.benamningvarugrupperbutik.Where(nam => nam.varugrupperkundid == citm.varugrupp);
                                if (names.Any())
                                {
                                    foreach (var n in names)
                                    {
                                        var name = new StoreDepartmentName();
                                        name.Id = n.id;
                                        name.LandId = n.land;
                                        name.Name = n.benamning;
                                        dep.StoreDepartmentNames.Add(name);
                                    }
                                }
                                else
                                {
                                    dep.StoreDepartmentNames = null;
                                }
                            }
                            // forsaljning is mapped to a bool: only the value 1 gives true, and
                            // any other value gives false.
                            if (citm.varugrupperbutik.forsaljning == 1)
                            {
                                dep.Sales = true;
                            }
                            else
                            {
                                dep.Sales = false;
                            }
                            // fkonto and spcskonto are copied unchanged into SalesAccount and
                            // SpcsAccount.
                            dep.SalesAccount = citm.varugrupperbutik.fkonto;
                            dep.SpcsAccount = citm.varugrupperbutik.spcskonto;

                            if (!alldetails)
                            {
                                var depVat = new List<StoreDepartmentVat>();
                                // The VAT link is found by department id and by the land of the
                                // linked moms row; the first match becomes the only entry.
                                var vat = ctx.varugrupperbutikmoms.FirstOrDefault(v => v.varugruppkunderid == citm.varugrupperbutik.id && v.moms.landid == landid);
                                if (vat != null)
                                {
                                    // Each VAT entry pairs the link row's id with a Vat object
                                    // holding the moms row's id, land id and moms1 value.
                                    var vatVal = new Models.Vat();
                                    var vatItm = new StoreDepartmentVat();
                                    vatItm.Id = vat.id;
                                    vatVal.Id = vat.moms.id;
                                    vatVal.LandId = vat.moms.landid;
                                    vatVal.VatValue = vat.moms.moms1;
                                    vatItm.Vat = vatVal;
                                    depVat.Add(vatItm);
                                }
                                else
                                {
                                    // When the department has no VAT for the customer's land,
                                    // StoreDepartmentVats is set to null.
                                    depVat = null;
                                }
                                dep.StoreDepartmentVats = depVat;
                            }
                            else
                            {
                                List<StoreDepartmentVat> depVat;
                                // All VAT links of the department are loaded for every land and
                                // mapped one entry per link.
                                var vats = ctx.varugrupperbutikmoms.Where(v => v.varugruppkunderid == citm.varugrupperbutik.id).ToList();
                                if (vats.Any())
                                {
                                    depVat = new List<StoreDepartmentVat>();
                                    foreach (var vat in vats)
                                    {
                                        var vatVal = new Models.Vat();
                                        var vatItm = new StoreDepartmentVat();
                                        vatItm.Id = vat.id;
                                        vatVal.Id = vat.moms.id;
                                        vatVal.LandId = vat.moms.landid;
                                        vatVal.VatValue = vat.moms.moms1;
                                        vatItm.Vat = vatVal;
                                        depVat.Add(vatItm);
                                    }
                                    // StoreDepartmentVats is assigned here only when at least one
                                    // VAT link exists.
                                    dep.StoreDepartmentVats = depVat;
                                }
                                else
                                {
                                    depVat = null;
                                }
                            }

                            // vmb is nullable: both null and any value other than 1 give Vmb
                            // false.
                            if (citm.varugrupperbutik.vmb != null && citm.varugrupperbutik.vmb == 1)
                            {
                                dep.Vmb = true;
                            }
                            else
                            {
                                dep.Vmb = false;
                            }
                            storeItem.StoreDepartment = dep;

                            // Deleted is derived from borttagen == 1, the same column the query
                            // filters on.
                            storeItem.Deleted = (citm.borttagen == 1);
                            // Items are added in the order the query returns them; no sorting is
                            // applied.
                            departments.Add(storeItem);
                        }
                        // The 200 body is the list of StoreItem objects, each with its department
                        // embedded.
                        return Request.CreateResponse(HttpStatusCode.OK, departments);
                    }
                    else
                    {
                        // This 404 means the customer exists but has no non-deleted items in the
                        // requested department.
                        var messageNotFound = string.Format("No CustomerItems exists in database.");
                        return Request.CreateResponse(HttpStatusCode.NotFound, messageNotFound);
                    }
                }
                else
                {
                    // This 404 means no customer row matched customerid, so no item query was run.
                    var messageRS = string.Format("No Store with given id exists in database.");
                    return Request.CreateResponse(HttpStatusCode.NotFound, messageRS);
                }
            }
        }
    }
}
