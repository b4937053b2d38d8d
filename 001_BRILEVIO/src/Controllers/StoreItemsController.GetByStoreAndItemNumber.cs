/*
 * Answers an authorized GET for one store item, given a store id and an item number, and builds a
 * StoreItem model by copying Entity Framework rows into plain model objects. It first loads the
 * store record and takes its region's country id. It then finds the item among departments owned
 * by that store and fills in the item's prices, descriptions, unit, stock per storage spot, and
 * department with its names and VAT. When alldetails is false, prices, descriptions, department
 * names and VAT are each narrowed to the one row for the store's country; when true, every row is
 * returned. If no rows are found, a collection is set to null rather than left empty. A missing
 * store or item gives a 404 with a text message.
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
    public partial class StoreItemsController : ApiController
    {
        [Authorize]
        public HttpResponseMessage Get(int customerid, string itemnumber, bool alldetails = false)
        {
            // The context is disposed when the method returns. Every navigation property read
            // below runs while it is still open, because the response carries only the copied
            // model objects.
            using (FENNENOREntities entities = new FENNENOREntities())
            {
                // No entity is changed or saved here, so turning off change detection only saves
                // work on the many reads below.
                entities.Configuration.AutoDetectChangesEnabled = false;
                // A missing store falls through to the 404 at the end of the method.
                var reg = entities.butikregister.FirstOrDefault(reg2 => reg2.id == customerid);
                if (reg != null)
                {
                    // This country id of the store's region is the key that each alldetails ==
                    // false filter below compares against.
                    var landid = reg.region.land;
                    // The item must match the number and belong to a department whose kundid is
                    // this store. The same item number under another store is therefore not found.
                    // If several rows match, the first one the database returns is used.
                    var itm = entities.artiklarbutik.FirstOrDefault(i => i.artikelnr == itemnumber && i.varugrupperbutik.kundid == customerid);
                    if (itm != null)
                    {
                        #region Departments
                            // The department model is created here but filled only in the
                            // StoreDepartment region further down, then attached to the item near
                            // the end.
                            StoreDepartment dpt = new StoreDepartment();
                        #endregion
                        #region StoreItem
                        StoreItem stm = new StoreItem();
                        // Both lists start empty so the branches below can Add to them. A branch
                        // replaces a list with null when nothing is found.
                        stm.StoreItemDescriptions = new List<StoreItemDescription>();
                        stm.StoreItemPrices = new List<StoreItemPrice>();
                        stm.Barcode = itm.streckkod;

                        //Prices
                        if (!alldetails)
                        {
                            // Only the first price row for the store's country is taken. With no
                            // ordering, which row wins is up to the database if there are several.
                            var pris = itm.prislistaartiklarbutik.Where(p => p.landid == landid).FirstOrDefault();
                            if (pris != null)
                            {
                                StoreItemPrice spr = new StoreItemPrice();
                                // The buy price goes through Convert.ToDecimal, while the sell
                                // price is assigned as it is stored.
                                spr.BuyPrice = Convert.ToDecimal(pris.inpris);
                                spr.Sellprice = pris.utpris;
                                spr.LandId = pris.landid;
                                spr.Id = pris.id;
                                stm.StoreItemPrices.Add(spr);
                            }
                            else
                                stm.StoreItemPrices = null;
                        }
                        else
                        {
                            // ToList loads every country's prices once, so Any and the loop work
                            // on the same in-memory rows.
                            var pris = itm.prislistaartiklarbutik.ToList();
                            if (pris.Any())
                            {
                                foreach (var price in pris)
                                {
                                    StoreItemPrice spr = new StoreItemPrice();
                                    spr.BuyPrice = Convert.ToDecimal(price.inpris);
                                    spr.Sellprice = price.utpris;
                                    spr.LandId = price.landid;
                                    spr.Id = price.id;
                                    stm.StoreItemPrices.Add(spr);
                                }
                            }
                            else
                                stm.StoreItemPrices = null;
                        }

                        //CatalogNumber
                        stm.CatalogNumber = itm.katalognr;

                        //Decriptions
                        if (!alldetails)
                        {
                            // This works the same way as the price lookup, but the description row
                            // keeps its country in the column named land.
                            var desc = itm.varubeskrivningartiklarbutik.Where(d => d.land == landid).FirstOrDefault();
                            if (desc != null)
                            {
                                StoreItemDescription dsc = new StoreItemDescription();
                                dsc.Description = desc.varubeskrivning;
                                dsc.Id = desc.id;
                                dsc.LandId = desc.land;
                                stm.StoreItemDescriptions.Add(dsc);
                            }
                            else
                                stm.StoreItemDescriptions = null;
                        }
                        else
                        {
                            // With alldetails, descriptions in every country are returned, each
                            // carrying its own LandId.
                            var desc = itm.varubeskrivningartiklarbutik.ToList();
                            if (desc.Any())
                            {
                                foreach (var d in desc)
                                {
                                    StoreItemDescription dsc = new StoreItemDescription();
                                    dsc.Description = d.varubeskrivning;
                                    dsc.Id = d.id;
                                    dsc.LandId = d.land;
                                    stm.StoreItemDescriptions.Add(dsc);
                                }
                            }
                            else
                                stm.StoreItemDescriptions = null;
                        }
                       
                        //Unit
                        stm.Unit = new Unit
                        {
                            Id = itm.enheter.id,
                            Type = itm.enheter.typ
                        };
                        //Extras
                        stm.Extra1 = itm.frifalt1;
                        // Each free field frifaltN is copied unchanged into ExtraN, from 1 to 12.
                        stm.Extra2 = itm.frifalt2;
                        stm.Extra3 = itm.frifalt3;
                        stm.Extra4 = itm.frifalt4;
                        stm.Extra5 = itm.frifalt5;
                        stm.Extra6 = itm.frifalt6;
                        stm.Extra7 = itm.frifalt7;
                        stm.Extra8 = itm.frifalt8;
                        stm.Extra9 = itm.frifalt9;
                        stm.Extra10 = itm.frifalt10;
                        stm.Extra11 = itm.frifalt11;
                        stm.Extra12 = itm.frifalt12;

                        //Id
                        stm.Id = itm.id;

                        //ItemId
                        stm.ItemId = itm.varukod;

                        //ItemNr
                        stm.ItemNumber = itm.artikelnr;

                        //ItemUnit
                        stm.Unit = new Unit
                        {
                            Id = itm.enheter.id,
                            Type = itm.enheter.typ
                        };

                        //Storage
                        List<StoreItemStorageAmount> storageList = new List<StoreItemStorageAmount>();

                        // Stock rows are limited to this item and to storage spots registered to
                        // the same store. The query stays deferred, so Any and the foreach below
                        // each send their own database query.
                        var storge = entities.lagersaldoartiklarbutik.Where(s => s.artiklarkunderid == itm.id && s.lagerplatser.kundregisterid == customerid);
                        if (storge.Any())
                        {
                            foreach (var stor in storge)
                            {
                                StoreItemStorageAmount bStorage = new StoreItemStorageAmount();
                                bStorage.Amount = stor.lagersaldo;
                                bStorage.Id = stor.id;
                                StorageSpot storageSpot = new StorageSpot();
                                // Because of the filter above, this is always the requested
                                // customerid.
                                storageSpot.CustomerId = stor.lagerplatser.kundregisterid;
                                storageSpot.Description = stor.lagerplatser.benämning;
                                storageSpot.Id = stor.lagerplatser.id;
                                bStorage.StorageSpot = storageSpot;
                                storageList.Add(bStorage);
                            }
                        }
                        else
                            storageList = null;

                        // This is null when the item has no stock row at this store's storage
                        // spots.
                        stm.StoreItemStorageAmounts = storageList;

                        // This response never includes a supplier.
                        stm.Supplier = null;

                        #region StoreDepartment
                        // The department is the item's own department. The item lookup required
                        // its kundid to equal customerid, so StoreId below echoes the request.
                        dpt.Account = itm.varugrupperbutik.konto;
                        dpt.StoreId = itm.varugrupperbutik.kundid;
                        dpt.Id = itm.varugrupperbutik.id;
                        dpt.IncomeAccount = itm.varugrupperbutik.ikonto;

                        //Name
                        if (!alldetails)
                        {
                            // The list is recreated here and later set to null if no name exists
                            // for the store's country.
                            dpt.StoreDepartmentNames = new List<StoreDepartmentName>();
                            StoreDepartmentName sDn = new StoreDepartmentName();
                            // This returns the first department name whose land equals the store's
                            // country, or null if there is none.
                            var name = itm.varugrupperbutik.benamningvarugrupperbutik.Where(n => n.land == landid).FirstOrDefault();

                            if (name != null)
                            {
                                sDn.Id = name.id;
                                sDn.LandId = name.land;
                                sDn.Name = name.benamning;
                                dpt.StoreDepartmentNames.Add(sDn);
                            }
                            else
                                dpt.StoreDepartmentNames = null;
                        }
                        else
                        {
                            dpt.StoreDepartmentNames = new List<StoreDepartmentName>();
                            // Names are read from the entity set by the item's varugrupp key
                            // instead of through the department navigation. This returns every
                            // country's name for that key.
                            var name = entities.benamningvarugrupperbutik.Where(nam => nam.varugrupperkundid == itm.varugrupp);
                            if (name.Any())
                            {
                                foreach (var n in name)
                                {
                                    StoreDepartmentName sDn = new StoreDepartmentName();
                                    sDn.Id = n.id;
                                    sDn.LandId = n.land;
                                    sDn.Name = n.benamning;
                                    dpt.StoreDepartmentNames.Add(sDn);
                                }
                            }
                            else
                                dpt.StoreDepartmentNames = null;
                        }

                        //Sales
                        if (itm.varugrupperbutik.forsaljning == 1)
                        {
                            // Only a stored value of exactly 1 counts as true. Zero or any other
                            // number falls to the else branch.
                            dpt.Sales = true;
                        }
                        else
                        {
                            dpt.Sales = false;
                        }

                        // The sales and SPCS accounts are copied without change, whatever the
                        // Sales flag is.
                        dpt.SalesAccount = itm.varugrupperbutik.fkonto;
                        dpt.SpcsAccount = itm.varugrupperbutik.spcskonto;

                        //Vat
                        if (!alldetails)
                        {
                            List<StoreDepartmentVat> vatList = new List<StoreDepartmentVat>();
                            // The filter joins through the VAT rate to its country. For example, a
                            // department linked to rates for countries 1 and 2, in a store whose
                            // landid is 2, yields only the country 2 link.
                            var vat = entities.varugrupperbutikmoms.Where(v => v.varugruppkunderid == itm.varugrupperbutik.id && v.moms.landid == landid).FirstOrDefault();

                            if (vat != null)
                            {
                                Models.Vat fVat = new Models.Vat();
                                StoreDepartmentVat dVat = new StoreDepartmentVat();

                                dVat.Id = vat.id;
                                fVat.Id = vat.moms.id;
                                fVat.LandId = vat.moms.landid;
                                fVat.VatValue = vat.moms.moms1;
                                dVat.Vat = fVat;
                                vatList.Add(dVat);
                            }
                            else
                                vatList = null;

                            // This is null when the department has no VAT link for the store's
                            // country.
                            dpt.StoreDepartmentVats = vatList;
                        }
                        else
                        {
                            // ToList loads every VAT link of the department once, so the VAT rows
                            // are read in a single query.
                            var vat = entities.varugrupperbutikmoms.Where(v => v.varugruppkunderid == itm.varugrupperbutik.id).ToList();
                            List<StoreDepartmentVat> vatList;
                            if (vat.Any())
                            {
                                vatList = new List<StoreDepartmentVat>();
                                foreach (var v in vat)
                                {
                                    Models.Vat fVat = new Models.Vat();
                                    StoreDepartmentVat dVat = new StoreDepartmentVat();

                                    dVat.Id = v.id;
                                    fVat.Id = v.moms.id;
                                    fVat.LandId = v.moms.landid;
                                    fVat.VatValue = v.moms.moms1;
                                    dVat.Vat = fVat;
                                    vatList.Add(dVat);
                                }
                                // In this branch the department's VAT list is assigned only here.
                                // With no rows, it keeps whatever value a new StoreDepartment
                                // starts with, and vatList = null below does not touch dpt.
                                dpt.StoreDepartmentVats = vatList;
                            }
                            else
                                vatList = null;
                        }

                        //Vmb
                        if (itm.varugrupperbutik.vmb == 1)
                        {
                            // This uses the same rule as Sales: only a stored 1 counts as true.
                            dpt.Vmb = true;
                        }
                        else
                        {
                            dpt.Vmb = false;
                        }
                        #endregion

                        // The department is attached only after all of its fields are filled.
                        stm.StoreDepartment = dpt;
                        // The deleted flag is true only when borttagen is exactly 1.
                        stm.Deleted = itm.borttagen == 1 ? true : false;
                        // The model is returned with status 200, and Web API serializes it in the
                        // format the request negotiates.
                        return Request.CreateResponse(HttpStatusCode.OK, stm);
                        #endregion
                    }
                    else
                    {
                        // The message echoes the requested item number. It is sent both when the
                        // number is unknown and when it exists only under another store.
                        string notFoundMessage = string.Format("StoreItem with itemnumber = {0} not found.", itemnumber);
                        return Request.CreateResponse(HttpStatusCode.NotFound, notFoundMessage);
                    }
                }
                else
                {
                    // string.Format has no arguments here, so the text is returned unchanged.
                    string notFoundMessage = string.Format("No Store with given id exists in database.");
                    return Request.CreateResponse(HttpStatusCode.NotFound, notFoundMessage);
                }
            }
        }
    }
}
