/*
 * Serves an authorized HTTP GET that returns one store item of one customer as a StoreItem model,
 * built from Entity Framework rows. It first loads the customer, then loads the item only through
 * a department owned by that customer, and answers 404 with a text message when either is missing.
 * The alldetails flag switches prices, descriptions, department names and VAT between a single
 * default entry and every matching entry. When prices, descriptions, department names or storage
 * amounts find no rows, that property is set to null rather than an empty list. Storage amounts
 * come back in full in both modes, and one context serves the whole call and is disposed in
 * finally.
 */
using BRILEVIO.Entities;
using BRILEVIO.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace BRILEVIO.Controllers
{
    public partial class StoreItemsController : ApiController
    {
        /// <summary>
        /// Get specified customer's and item's details
        /// </summary>
        /// <param name="customerid">CustomerId - ButikRegister - Required</param>
        /// <param name="itemid">ArtikelId - Artiklar - Required</param>
        /// <param name="alldetails">Indicate if all details besides defaults should be returned</param>
        /// <returns>Detailed or default information about specified item belonging to specified customer</returns>
        [Authorize]
        public HttpResponseMessage Get(int customerid, int itemid, bool alldetails = false)
        {
            // Starts as null so the finally block can tell whether the context was ever created;
            // if the constructor throws, there is nothing to dispose.
            FENNENOREntities entities = null;

            try
            {
                // One context serves every query in this method, and the lazy navigation reads
                // further down (region, prislistaartiklarbutik, varugrupperbutik, moms,
                // lagerplatser) all depend on it staying open until the response is built.
                entities = new FENNENOREntities();
                // The method only reads, so turning off automatic change detection spares Entity
                // Framework from scanning tracked entities on each query; nothing is saved, so no
                // change is lost.
                entities.Configuration.AutoDetectChangesEnabled = false;
                // FirstOrDefault gives null for an unknown id, which leads to the "No Store" 404
                // at the end instead of an exception.
                var customer = entities.butikregister.Where(reg => reg.id == customerid).FirstOrDefault();
                // Holds the customer's country id; it is read only by the default-VAT queries,
                // which pick the VAT row for this country.
                int? land;
                
                if (customer != null)
                {
                    // The item must match the id and also sit in a department whose kundid is the
                    // requested customer, so an existing item owned by another customer gives the
                    // same 404 as a missing one.
                    var itm = entities.artiklarbutik.Where(i => i.id == itemid && i.varugrupperbutik.kundid == customerid).FirstOrDefault();
                    // Read through the customer's region, so every default-VAT lookup below
                    // depends on this navigation being loaded.
                    land = customer.region.land;

                    if (itm != null)
                    {
                        // The StoreItem and its StoreDepartment are filled piece by piece and
                        // joined only at the end, just before the 200 response.
                        StoreItem pItem = new StoreItem();
                        StoreDepartment department = new StoreDepartment();

                        // StoreItemPrice
                        pItem.StoreItemPrices = new List<StoreItemPrice>();

                        // Barcode
                        pItem.Barcode = itm.streckkod;

                        // Default mode keeps only the first price row with faststallare equal to
                        // 0; which row counts as first is the order the navigation collection
                        // returns. Example: rows A (faststallare 0), B (faststallare 1), C
                        // (faststallare 0) give only A here, while alldetails gives A and C.
                        if (!alldetails)
                        {
                            // default price
                            var price = itm.prislistaartiklarbutik.Where(p => p.faststallare == 0).FirstOrDefault();

                            if(price != null)
                            {
                                // Replaces the list created above with a fresh empty one, which
                                // then receives the single default price.
                                pItem.StoreItemPrices = new List<StoreItemPrice>();

                                StoreItemPrice pPrice = new StoreItemPrice();
                                pPrice.BuyPrice = Convert.ToDecimal(price.inpris);
                                pPrice.Sellprice = price.utpris;
                                pPrice.LandId = price.landid;
                                pPrice.Id = price.id;
                                pItem.StoreItemPrices.Add(pPrice);
                            }
                            else
                            {
                                // With no qualifying price the client gets null, not an empty
                                // array.
                                pItem.StoreItemPrices = null;
                            }
                        }
                        else
                        {
                            // all prices
                            var prices = itm.prislistaartiklarbutik.Where(p => p.faststallare == 0).ToList();

                            // All-details mode keeps the same faststallare filter and differs only
                            // in returning every matching row, one per country when rows differ by
                            // landid.
                            if (prices.Any())
                            {
                                foreach (var price in prices)
                                {
                                    StoreItemPrice pPrice = new StoreItemPrice();
                                    pPrice.BuyPrice = Convert.ToDecimal(price.inpris);
                                    pPrice.Sellprice = price.utpris;
                                    pPrice.LandId = price.landid;
                                    pPrice.Id = price.id;
                                    pItem.StoreItemPrices.Add(pPrice);
                                }
                            }
                            else
                            {
                                // Matches default mode: no qualifying rows means null.
                                pItem.StoreItemPrices = null;
                            }
                        }

                        // CatalogNumber
                        pItem.CatalogNumber = itm.katalognr;

                        // StoreItemDescription
                        pItem.StoreItemDescriptions = new List<StoreItemDescription>();
                        
                        // Descriptions follow the same pattern as prices, using Überskriven equal
                        // to 0 as the filter and the first match as the default.
                        if(!alldetails)
                        {
                            // default description
                            var desc = itm.varubeskrivningartiklarbutik.Where(v => v.Überskriven == 0).FirstOrDefault();

                            if(desc != null)
                            {
                                StoreItemDescription pDescription = new StoreItemDescription();
                                pDescription.Description = desc.varubeskrivning;
                                pDescription.Id = desc.id;
                                pDescription.LandId = desc.land;
                                pItem.StoreItemDescriptions.Add(pDescription);
                            }
                            else
                            {
                                // A missing default description leaves the property null.
                                pItem.StoreItemDescriptions = null;
                            }
                        }
                        else
                        {
                            // all descriptions
                            var descs = itm.varubeskrivningartiklarbutik.Where(v => v.Überskriven == 0).ToList();

                            // Each matching description keeps its own land, so a client can choose
                            // the text for its country.
                            if(descs.Any())
                            {
                                foreach (var desc in descs)
                                {
                                    StoreItemDescription pDescription = new StoreItemDescription();
                                    pDescription.Description = desc.varubeskrivning;
                                    pDescription.Id = desc.id;
                                    pDescription.LandId = desc.land;
                                    pItem.StoreItemDescriptions.Add(pDescription);
                                }
                            }
                            else
                            {
                                // No matching descriptions in all-details mode also gives null.
                                pItem.StoreItemDescriptions = null;
                            }
                        }
                        
                        // Extra
                        pItem.Extra1 = itm.frifalt1;
                        pItem.Extra2 = itm.frifalt2;
                        pItem.Extra3 = itm.frifalt3;
                        pItem.Extra4 = itm.frifalt4;
                        pItem.Extra5 = itm.frifalt5;
                        pItem.Extra6 = itm.frifalt6;
                        pItem.Extra7 = itm.frifalt7;
                        pItem.Extra8 = itm.frifalt8;
                        pItem.Extra9 = itm.frifalt9;
                        pItem.Extra10 = itm.frifalt10;
                        pItem.Extra11 = itm.frifalt11;
                        pItem.Extra12 = itm.frifalt12;

                        // ID
                        pItem.Id = itm.id;

                        // ItemId
                        pItem.ItemId = itm.varukod;

                        // ItemNumber
                        pItem.ItemNumber = itm.artikelnr;

                        // Unit
                        pItem.Unit = new Unit()
                        {
                            Id = itm.enheter.id,
                            Type = itm.enheter.typ
                        };

                        // StorageAmount
                        var storageAmounts = new List<StoreItemStorageAmount>();
                        // Storage rows are read in both modes and restricted to storage spots
                        // registered to the same customer, so stock held on another customer's
                        // spots is not returned. The query is deferred: Any and the foreach below
                        // each run it against the database.
                        var amounts = entities.lagersaldoartiklarbutik.Where(s => s.artiklarkunderid == itm.id && s.lagerplatser.kundregisterid == customerid);

                        if (amounts.Any())
                        {
                            // Each balance carries its storage spot's customer id, description and
                            // id, so a client can see where the amount is held.
                            foreach (var amount in amounts)
                            {
                                StoreItemStorageAmount pAmount = new StoreItemStorageAmount();
                                pAmount.Amount = amount.lagersaldo;
                                pAmount.Id = amount.id;

                                StorageSpot pSpot = new StorageSpot();
                                pSpot.CustomerId = amount.lagerplatser.kundregisterid;
                                pSpot.Description = amount.lagerplatser.benämning;
                                pSpot.Id = amount.lagerplatser.id;

                                pAmount.StorageSpot = pSpot;
                                storageAmounts.Add(pAmount);
                            }
                        }
                        else
                        {
                            // No storage rows gives null rather than an empty list.
                            storageAmounts = null;
                        }

                        // Assigned after the branch so the null from the empty case is also
                        // carried over.
                        pItem.StoreItemStorageAmounts = storageAmounts;

                        // Supplier
                        pItem.Supplier = null;

                        // Deleted
                        pItem.Deleted = itm.borttagen == 1;

                        // StoreDepartment
                        department.Account = itm.varugrupperbutik.konto;
                        // Department fields are copied from the navigation of the item found
                        // above; because of the filter on the item query, StoreId always equals
                        // the requested customerid.
                        department.StoreId = itm.varugrupperbutik.kundid;
                        department.Id = itm.varugrupperbutik.id;
                        department.IncomeAccount = itm.varugrupperbutik.ikonto;

                        // Department names follow the default/all split, but the two modes read
                        // from different sources, as described below.
                        if (!alldetails)
                        {
                            // The list is created before the lookup and replaced by null when no
                            // name is found.
                            department.StoreDepartmentNames = new List<StoreDepartmentName>();

                            // default name
                            var name = itm.varugrupperbutik.benamningvarugrupperbutik.Where(nam => nam.skrivskyddad == 0).FirstOrDefault();

                            // Default mode takes the first name of the department with
                            // skrivskyddad equal to 0.
                            if(name != null)
                            {
                                StoreDepartmentName pName = new StoreDepartmentName();
                                pName.Id = name.id;
                                pName.LandId = name.land;
                                pName.Name = name.benamning;
                                department.StoreDepartmentNames.Add(pName);
                            }
                            else
                            {
                                // No qualifying default name leaves StoreDepartmentNames null.
                                department.StoreDepartmentNames = null;
                            }
                        }
                        else
                        {
                            department.StoreDepartmentNames = new List<StoreDepartmentName>();

                            // all names
                            var names = entities.benamningvarugrupperbutik.Where(nam => nam.varugrupperkundid == itm.varugrupp);

                            // All-details mode queries the name table directly by the item's
                            // varugrupp and applies no skrivskyddad filter, so it can return names
                            // that default mode skips. Any and foreach each send their own query.
                            if(names.Any())
                            {
                                foreach (var name in names)
                                {
                                    StoreDepartmentName pName = new StoreDepartmentName();
                                    pName.Id = name.id;
                                    pName.LandId = name.land;
                                    pName.Name = name.benamning;
                                    department.StoreDepartmentNames.Add(pName);
                                }
                            }
                            else
                            {
                                // An empty name set gives null here as well.
                                department.StoreDepartmentNames = null;
                            }
                        }

                        // Only the value 1 gives true; 0 or any other stored value gives false.
                        if (itm.varugrupperbutik.forsaljning == 1)
                        {
                            department.Sales = true;
                        }
                        else
                        {
                            department.Sales = false;
                        }

                        department.SalesAccount = itm.varugrupperbutik.fkonto;
                        department.SpcsAccount = itm.varugrupperbutik.spcskonto;

                        // Default VAT is the first row of this department whose VAT record has
                        // landid equal to the customer's country. Example: VAT rows for lands 1
                        // and 2 with the customer in land 2 give only the land-2 row; alldetails
                        // gives both.
                        if (!alldetails)
                        {
                            List<StoreDepartmentVat> pDepartmentVats = new List<StoreDepartmentVat>();

                            // default vat
                            var vat = entities.varugrupperbutikmoms.Where(v => v.varugruppkunderid == itm.varugrupperbutik.id && v.moms.landid == land).FirstOrDefault();

                            if (vat != null)
                            {
                                Vat pVatPercent = new Vat();
                                StoreDepartmentVat pDepartmentVat = new StoreDepartmentVat();
                                pDepartmentVat.Id = vat.id;
                                pVatPercent.Id = vat.moms.id;
                                pVatPercent.LandId = vat.moms.landid;
                                pVatPercent.VatValue = vat.moms.moms1;
                                pDepartmentVat.Vat = pVatPercent;
                                pDepartmentVats.Add(pDepartmentVat);
                                department.StoreDepartmentVats = pDepartmentVats;
                            }
                            else
                            {
                                // No VAT row for the customer's country gives null.
                                pDepartmentVats = null;
                                department.StoreDepartmentVats = pDepartmentVats;
                            }
                        }
                        else
                        {
                            // all vats
                            var vats = entities.varugrupperbutikmoms.Where(v => v.varugruppkunderid == itm.varugrupperbutik.id).ToList();

                            // All-details mode lists every VAT row of the department, whatever its
                            // country, each with its VAT id, land and value; StoreDepartmentVats
                            // is assigned only when at least one row exists.
                            if (vats.Any())
                            {
                                var pDepartmentVats = new List<StoreDepartmentVat>();

                                foreach (var vat in vats)
                                {
                                    Vat pVatPercent = new Vat();
                                    StoreDepartmentVat pDepartmentVat = new StoreDepartmentVat();
                                    pDepartmentVat.Id = vat.id;
                                    pVatPercent.Id = vat.moms.id;
                                    pVatPercent.LandId = vat.moms.landid;
                                    pVatPercent.VatValue = vat.moms.moms1;
                                    pDepartmentVat.Vat = pVatPercent;
                                    pDepartmentVats.Add(pDepartmentVat);
                                }

                                department.StoreDepartmentVats = pDepartmentVats;
                            }
                        }

                        // default vat
                        if (!alldetails)
                        {
                            // Builds department.StoreDepartmentVats again with the same queries
                            // and rules as the block above, and this assignment is what the
                            // response carries.
                            List<StoreDepartmentVat> pDepartmentVats = new List<StoreDepartmentVat>();

                            // default vat
                            var vat = entities.varugrupperbutikmoms.Where(v => v.varugruppkunderid == itm.varugrupperbutik.id && v.moms.landid == land).FirstOrDefault();

                            if (vat != null)
                            {
                                Vat pVatPercent = new Vat();
                                StoreDepartmentVat pDepartmentVat = new StoreDepartmentVat();
                                pDepartmentVat.Id = vat.id;
                                pVatPercent.Id = vat.moms.id;
                                pVatPercent.LandId = vat.moms.landid;
                                pVatPercent.VatValue = vat.moms.moms1;
                                pDepartmentVat.Vat = pVatPercent;
                                pDepartmentVats.Add(pDepartmentVat);
                                department.StoreDepartmentVats = pDepartmentVats;
                            }
                            else
                            {
                                pDepartmentVats = null;
                                department.StoreDepartmentVats = pDepartmentVats;
                            }
                        }
                        else
                        {
                            // all vats
                            var vats = entities.varugrupperbutikmoms.Where(v => v.varugruppkunderid == itm.varugrupperbutik.id).ToList();

                            if (vats.Any())
                            {
                                var pDepartmentVats = new List<StoreDepartmentVat>();

                                foreach (var vat in vats)
                                {
                                    Vat pVatPercent = new Vat();
                                    StoreDepartmentVat pDepartmentVat = new StoreDepartmentVat();
                                    pDepartmentVat.Id = vat.id;
                                    pVatPercent.Id = vat.moms.id;
                                    pVatPercent.LandId = vat.moms.landid;
                                    pVatPercent.VatValue = vat.moms.moms1;
                                    pDepartmentVat.Vat = pVatPercent;
                                    pDepartmentVats.Add(pDepartmentVat);
                                }

                                department.StoreDepartmentVats = pDepartmentVats;
                            }
                        }

                        // Vmb
                        if (itm.varugrupperbutik.vmb == 1)
                        {
                            // As with Sales, only a stored 1 counts as true.
                            department.Vmb = true;
                        }
                        else
                        {
                            department.Vmb = false;
                        }

                        // The department is attached last, after names, accounts, VAT and Vmb are
                        // set.
                        pItem.StoreDepartment = department;

                        // Returns 200 with the full model, which Web API serializes in the
                        // negotiated format; the finally block still runs and disposes the context
                        // afterward.
                        return Request.CreateResponse(HttpStatusCode.OK, pItem);
                    }
                    else
                    {
                        // Example: itemid 17 gives the body "StoreItem with id = 17 not found";
                        // the same answer comes back when the item exists under another customer.
                        var message = string.Format("StoreItem with id = {0} not found", itemid);
                        return Request.CreateResponse(HttpStatusCode.NotFound, message);
                    }
                }
                else
                {
                    // The message does not include the customer id that was not found.
                    var message = string.Format("No Store with given id exists in database.");
                    return Request.CreateResponse(HttpStatusCode.NotFound, message);
                }


            }
            finally
            {
                // Runs on every exit, including the three returns and any exception from the
                // queries, so the context is disposed on each path once it was created.
                if (entities != null)
                {
                    entities.Dispose();
                }
            }
        }
    }
}
