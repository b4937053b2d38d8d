/*
 * An authorized Web API GET looks up a store by id and returns its items that are not marked
 * deleted, each as a StoreItem built from the item row and its related prices, descriptions, unit,
 * free fields, storage balances and department. The alldetails flag sets how much related data is
 * copied: when false, each collection gets at most one entry, with price and VAT chosen for the
 * store's country; when true, every matching row is copied. Collections with no matching rows are
 * sent as null rather than as empty lists. All reads go through one entity context that is created
 * with change detection off and disposed when the method returns. The response is 200 with the
 * item list, or 404 with a text message when the store is unknown or has no items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRILEVIO.Entities;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers
{
    /// <summary>
    ///     API controller between the Web application and Inventory tables
    /// </summary>
    public partial class StoreItemsController : ApiController
    {
        /// <summary>
        ///     Get a list of all items related to a specific store
        /// </summary>
        /// <param name="customerid">Store id of the current customer</param>
        /// <param name="alldetails">Boolean containing all details or modest details</param>
        /// <returns></returns>
        [Authorize]
        public HttpResponseMessage Get(int customerid, bool alldetails = false)
        {
            // Change detection is turned off because the method only reads. Every navigation
            // property used below is read inside this using block, before the context is disposed.
            using (var entities = new FENNENOREntities {Configuration = {AutoDetectChangesEnabled = false}})
            {
                // FirstOrDefault gives null for an unknown id, and the method then falls through
                // to the 404 at the bottom.
                var cust = entities.butikregister.FirstOrDefault(reg => reg.id == customerid);

                if (cust != null)
                {
                    // Items belong to the store through their department
                    // (varugrupperbutik.kundid), not through a column of their own. Only rows with
                    // borttagen == 0 are kept.
                    var items = entities.artiklarbutik.Where(itm => itm.varugrupperbutik.kundid == cust.id && itm.borttagen == 0);

                    // Any() runs its own query before the loop. When the store exists but has no
                    // matching items, the second 404 is returned instead of an empty list.
                    if (items.Any())
                    {
                        // The store's country, taken from its region, chooses which price and
                        // which VAT row are used in the modest branches below.
                        int land = cust.region.land;
                        var itemlist = new List<StoreItem>();
                        foreach (var citm in items)
                        {
                            StoreItem item = new StoreItem();
                            StoreDepartment department = new StoreDepartment();
                            // Both lists start empty, but the branches below replace them with
                            // null when no rows are found. A client therefore gets null, not [],
                            // for an item without prices or descriptions.
                            item.StoreItemDescriptions = new List<StoreItemDescription>();
                            item.StoreItemPrices = new List<StoreItemPrice>();

                            //create barcode to send back 
                            item.Barcode = citm.streckkod;

                            // In the modest case, only a price whose landid equals the store's
                            // country is used. If several rows match, FirstOrDefault takes
                            // whichever comes first, because no ordering is applied.
                            if (alldetails == false)
                            {
                                var price =
                                        citm.prislistaartiklarbutik
                                            .FirstOrDefault(p => p.artiklarkunderid == citm.id && p.landid == land);
                                if (price != null)
                                {
                                    item.StoreItemPrices = new List<StoreItemPrice>();
                                    // inpris goes through Convert.ToDecimal, while utpris and the
                                    // ids are assigned as they are.
                                    StoreItemPrice itemPrice = new StoreItemPrice
                                    {
                                        BuyPrice = Convert.ToDecimal(price.inpris),
                                        Sellprice = price.utpris,
                                        LandId = price.landid,
                                        Id = price.id
                                    };
                                    item.StoreItemPrices.Add(itemPrice);

                                }
                                else
                                {
                                    item.StoreItemPrices = null;
                                }



                            }
                            else
                            {
                                // With all details, every price row of the item is copied, one
                                // StoreItemPrice per row, whatever its country.
                                var prices =
                                        citm.prislistaartiklarbutik
                                            .Where(p => p.artiklarkunderid == citm.id).ToList();
                                if (prices.Any())
                                {
                                    foreach (var itX in prices)
                                    {
                                        StoreItemPrice itemPrice = new StoreItemPrice
                                        {
                                            BuyPrice = Convert.ToDecimal(itX.inpris),
                                            Sellprice = itX.utpris,
                                            LandId = itX.landid,
                                            Id = itX.id
                                        };
                                        item.StoreItemPrices.Add(itemPrice);
                                    }
                                }
                                else
                                {
                                    item.StoreItemPrices = null;
                                }
                            }

                            item.CatalogNumber = citm.katalognr;

                            if (alldetails == false)
                            {
                                // Unlike the price, the modest description is not filtered by
                                // country. It is simply the first description linked to the item,
                                // so its LandId can differ from the store's country.
                                var desc =
                                        citm.varubeskrivningartiklarbutik.FirstOrDefault(v => v.artiklarkunderid == citm.id);
                                if (desc != null)
                                {
                                    StoreItemDescription itemdesc = new StoreItemDescription
                                    {
                                        Description = desc.varubeskrivning,
                                        Id = desc.id,
                                        LandId = desc.land
                                    };
                                    item.StoreItemDescriptions.Add(itemdesc);

                                }
                                else
                                {
                                    item.StoreItemDescriptions = null;
                                }



                            }
                            else
                            {
                                // Every description of the item is copied, each keeping its own
                                // LandId.
                                var descs =
                                        citm.varubeskrivningartiklarbutik.Where(v => v.artiklarkunderid == citm.id).ToList();
                                if (descs.Any())
                                {
                                    foreach (var desc in descs)
                                    {
                                        StoreItemDescription itemdesc = new StoreItemDescription
                                        {
                                            Description = desc.varubeskrivning,
                                            Id = desc.id,
                                            LandId = desc.land
                                        };
                                        item.StoreItemDescriptions.Add(itemdesc);
                                    }
                                }
                                else
                                {
                                    item.StoreItemDescriptions = null;
                                }
                            }



                            // The unit is built from the item's enheter navigation, so an item row
                            // must have a unit for this step to work.
                            item.Unit = new Unit
                            {
                                Id = citm.enheter.id,
                                Type = citm.enheter.typ
                            };
                            // The twelve free fields are copied one to one, frifalt1 to Extra1
                            // through frifalt12 to Extra12.
                            item.Extra1 = citm.frifalt1;
                            item.Extra2 = citm.frifalt2;
                            item.Extra3 = citm.frifalt3;
                            item.Extra4 = citm.frifalt4;
                            item.Extra5 = citm.frifalt5;
                            item.Extra6 = citm.frifalt6;
                            item.Extra7 = citm.frifalt7;
                            item.Extra8 = citm.frifalt8;
                            item.Extra9 = citm.frifalt9;
                            item.Extra10 = citm.frifalt10;
                            item.Extra11 = citm.frifalt11;
                            item.Extra12 = citm.frifalt12;
                            item.Id = citm.id;
                            // ItemId comes from varukod and ItemNumber from artikelnr. These are
                            // separate columns, distinct from the row key kept in Id.
                            item.ItemId = citm.varukod;
                            item.ItemNumber = citm.artikelnr;
                            item.Unit = new Unit
                            {
                                Id = citm.enheter.id,
                                Type = citm.enheter.typ
                            };
                            // Storage balances are read from their own table for each item, a
                            // query per loop pass. They are limited to storage locations whose
                            // kundregisterid equals the requested customerid, which is the same
                            // value as cust.id.
                            List<StoreItemStorageAmount> itemStorageAmounts = new List<StoreItemStorageAmount>();
                            var storages =
                                    entities.lagersaldoartiklarbutik.Where(
                                            s => s.artiklarkunderid == citm.id && s.lagerplatser.kundregisterid == customerid);
                            // When the item has no balance at any of this store's locations,
                            // StoreItemStorageAmounts is set to null.
                            if (storages.Any())
                            {
                                foreach (var citem in storages)
                                {
                                    // Each balance row brings along the storage location it
                                    // belongs to, with that location's customer id, description
                                    // and id.
                                    StoreItemStorageAmount itemStorageAmount = new StoreItemStorageAmount
                                    {
                                        Amount = citem.lagersaldo,
                                        Id = citem.id,
                                        StorageSpot = new StorageSpot
                                        {
                                            CustomerId = citem.lagerplatser.kundregisterid,
                                            Description = citem.lagerplatser.benämning,
                                            Id = citem.lagerplatser.id
                                        }
                                    };
                                    itemStorageAmounts.Add(itemStorageAmount);
                                }
                            }
                            else
                            {
                                itemStorageAmounts = null;
                            }
                            item.StoreItemStorageAmounts = itemStorageAmounts;

                            // No supplier is loaded here, so Supplier is always null in this
                            // response.
                            item.Supplier = null;
                            // The department is filled from the item's varugrupperbutik row: its
                            // accounts, store id, group id and key.
                            department.Account = citm.varugrupperbutik.konto;
                            department.StoreId = citm.varugrupperbutik.kundid;
                            department.GroupId = citm.varugrupperbutik.gruppid;
                            department.Id = citm.varugrupperbutik.id;
                            department.IncomeAccount = citm.varugrupperbutik.ikonto;

                            // In the modest case, the department name is the first entry of the
                            // department's name collection whose varugrupperkundid equals the
                            // item's varugrupp. No country filter is applied.
                            if (alldetails == false)
                            {
                                department.StoreDepartmentNames = new List<StoreDepartmentName>();
                                StoreDepartmentName name = new StoreDepartmentName();
                                var depts =
                                        citm.varugrupperbutik.benamningvarugrupperbutik.FirstOrDefault(
                                                nam => nam.varugrupperkundid == citm.varugrupp);
                                if (depts != null)
                                {
                                    name.Id = depts.id;
                                    name.LandId = depts.land;
                                    name.Name = depts.benamning;
                                    department.StoreDepartmentNames.Add(name);

                                }
                                else
                                {
                                    department.StoreDepartmentNames = null;
                                }
                            }
                            else
                            {
                                // With all details, the names are read from the
                                // benamningvarugrupperbutik table itself, not from the navigation
                                // collection. They are matched on the same varugrupp value, so
                                // every language row for that group is returned.
                                department.StoreDepartmentNames = new List<StoreDepartmentName>();
                                var names =
                                        entities.benamningvarugrupperbutik.Where(
                                                nam => nam.varugrupperkundid == citm.varugrupp);
                                if (names.Any())
                                {
                                    foreach (var nam in names)
                                    {
                                        StoreDepartmentName name = new StoreDepartmentName
                                        {
                                            Id = nam.id,
                                            LandId = nam.land,
                                            Name = nam.benamning
                                        };

                                        department.StoreDepartmentNames.Add(name);
                                    }
                                }
                                else
                                {
                                    department.StoreDepartmentNames = null;
                                }
                            }

                            // Only forsaljning == 1 counts as a sales department. Any other value,
                            // for example 0 or 2, gives Sales = false.
                            if (citm.varugrupperbutik.forsaljning == 1)
                            {
                                department.Sales = true;
                            }
                            else
                            {
                                department.Sales = false;
                            }
                            department.SalesAccount = citm.varugrupperbutik.fkonto;
                            department.SpcsAccount = citm.varugrupperbutik.spcskonto;
                            // In the modest case, at most one VAT row is used: the first link row
                            // for this department whose VAT entry belongs to the store's country.
                            // If none exists, StoreDepartmentVats becomes null.
                            if (alldetails == false)
                            {
                                List<StoreDepartmentVat> storeDepartmentVats = new List<StoreDepartmentVat>();

                                var vatt =
                                        entities.varugrupperbutikmoms.FirstOrDefault(
                                                v =>
                                                        v.varugruppkunderid == citm.varugrupperbutik.id &&
                                                        v.moms.landid == land);
                                if (vatt != null)
                                {
                                    Vat vat = new Vat();
                                    StoreDepartmentVat vatM = new StoreDepartmentVat();

                                    vatM.Id = vatt.id;
                                    vat.Id = vatt.moms.id;
                                    vat.LandId = vatt.moms.landid;
                                    // moms1 holds the VAT value of the linked moms row and is
                                    // copied unchanged into VatValue.
                                    vat.VatValue = vatt.moms.moms1;
                                    vatM.Vat = vat;
                                    storeDepartmentVats.Add(vatM);
                                }
                                else
                                {
                                    storeDepartmentVats = null;
                                }
                                department.StoreDepartmentVats = storeDepartmentVats;
                            }
                            else
                            {
                                // With all details, every VAT link of the department is copied,
                                // whatever its country.
                                var vatlist =
                                        entities.varugrupperbutikmoms.Where(
                                                v =>
                                                        v.varugruppkunderid == citm.varugrupperbutik.id).ToList();

                                // If the department has no VAT links, StoreDepartmentVats is not
                                // assigned in this branch and keeps whatever value a new
                                // StoreDepartment starts with.
                                if (vatlist.Any())
                                {
                                    List<StoreDepartmentVat> storeDepartmentVats = new List<StoreDepartmentVat>();
                                    foreach (var v in vatlist)
                                    {
                                        Vat vat = new Vat();
                                        StoreDepartmentVat vatM = new StoreDepartmentVat();

                                        vatM.Id = v.id;
                                        vat.Id = v.moms.id;
                                        vat.LandId = v.moms.landid;
                                        vat.VatValue = v.moms.moms1;
                                        vatM.Vat = vat;
                                        storeDepartmentVats.Add(vatM);
                                    }
                                    department.StoreDepartmentVats = storeDepartmentVats;
                                }
                            }
                            // Vmb is true only when vmb equals 1. A value of 0, null or anything
                            // else gives false.
                            if (citm.varugrupperbutik.vmb == 1 && citm.varugrupperbutik.vmb != null)
                            {
                                department.Vmb = true;
                            }
                            else
                            {
                                department.Vmb = false;
                            }
                            item.StoreDepartment = department;
                            // The items query kept only borttagen == 0 rows, so Deleted is false
                            // for every item returned by this method.
                            item.Deleted = citm.borttagen == 1;

                            itemlist.Add(item);

                        }

                        // The whole list is built in memory before it is sent, one StoreItem per
                        // non-deleted item of the store.
                        return Request.CreateResponse(HttpStatusCode.OK, itemlist);
                    }

                    // This 404 means the store exists but none of its departments holds an item
                    // that is not marked deleted.
                    string message = string.Format("No CustomerItems exists in database.");
                    return Request.CreateResponse(HttpStatusCode.NotFound, message);
                }

                // Reached only when no butikregister row has the requested id.
                string message1 = string.Format("No Store with given id exists in database.");
                return Request.CreateResponse(HttpStatusCode.NotFound, message1);
            }
        }

    }
}
