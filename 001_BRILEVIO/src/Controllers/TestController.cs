/*
 * Answers an authorized GET for one store item by building a StoreItem model from the item row and
 * its price, description, stock, department-name and VAT rows, all inside one context that is
 * disposed when the method returns. The store row is read first, because its region's country is
 * the filter for the per-country rows. With alldetails false each of those lists holds at most the
 * first row for that country; with alldetails true it holds every row of the item or department.
 * An empty lookup sets the matching list to null rather than leaving it empty, except the
 * all-details VAT list, which is only created when rows exist. A missing store or item gives 404
 * with an HttpError body.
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
    /// <summary>
    /// REST api to get Item by Item Id
    /// </summary>
    public class TestController : ApiController
    {

        /// <summary>
        /// Get Item with given Customer Id and Item Id
        /// </summary>
        /// <param name="customerid">Customer Id</param>
        /// <param name="itemid">Item Id</param>
        /// <param name="alldetails">Return only Prices and Descriptions of default Country or all</param>
        /// <returns>Return Item with given ItemId and CustomerId</returns>
        [Authorize]
        public HttpResponseMessage Get(int customerid, int itemid, bool alldetails = false)
        {
            // Every navigation read below (citm.enheter, citm.varugrupperbutik and the like)
            // happens while this context is open, and the response model is filled with plain
            // values before the block ends.
            using (BRILEVIO.Entities.FENNENOREntities hk = new BRILEVIO.Entities.FENNENOREntities())
            {
                // FirstOrDefault yields null when no store row has this id, which leads to the
                // final 404 branch with the generic store message.
                butikregister buiserRegister = hk.butikregister.Where(reg => reg.id == customerid).FirstOrDefault();
                if (buiserRegister != null)
                {

                    // The item must match itemid and belong to a department whose kundid equals
                    // customerid, so an existing item of another store counts as missing. Example:
                    // customerid 5, itemid 42 whose department has kundid 7 gives null and a 404
                    // "StoreItem with id = 42 not found".
                    artiklarbutik citm = hk.artiklarbutik.Where(i => i.id == itemid && i.varugrupperbutik.kundid == customerid).FirstOrDefault();
                    // The country id comes from the store's region and is read before the item
                    // check. It filters prices, descriptions, department names and VAT whenever
                    // alldetails is false.
                    int landid = buiserRegister.region.land;
                    if (citm != null)
                    {
                        // The department is filled field by field below and attached to the item
                        // only at the end, just before the response is built.
                        BRILEVIO.Models.StoreItem item = new BRILEVIO.Models.StoreItem();
                        BRILEVIO.Models.StoreDepartment department = new BRILEVIO.Models.StoreDepartment();
                        // The list is created here so the all-details branch can add into it; the
                        // single-country branch creates its own list or sets it to null.
                        item.StoreItemPrices = new List<BRILEVIO.Models.StoreItemPrice>();

                        item.Barcode = citm.streckkod; //Max 30 är allt scanner hanterar DGV_PLU_Barcode               


                        if (!alldetails)
                        {
                            // Only a price row for the store's country is taken, and
                            // FirstOrDefault keeps just the first if several match. Example:
                            // landid 1 with price rows for countries 1 and 2 gives one
                            // StoreItemPrice holding the country-1 row.
                            prislistaartiklarbutik prislistaartiklarbutik = citm.prislistaartiklarbutik.Where(pr => pr.landid == landid && pr.artiklarkunderid == citm.id).FirstOrDefault();
                            if (prislistaartiklarbutik != null)
                            {
                                item.StoreItemPrices = new List<StoreItemPrice>();
                                // The buy price goes through Convert.ToDecimal while the sell
                                // price is copied directly, so the two entity columns need not
                                // share a type.
                                BRILEVIO.Models.StoreItemPrice ingoingPrice = new BRILEVIO.Models.StoreItemPrice
                                {
                                    BuyPrice = Convert.ToDecimal(prislistaartiklarbutik.inpris),
                                    Sellprice = prislistaartiklarbutik.utpris,
                                    LandId = prislistaartiklarbutik.landid,
                                    Id = prislistaartiklarbutik.id
                                };
                                item.StoreItemPrices.Add(ingoingPrice);
                            }
                            else
                            {
                                // Null rather than an empty list tells the client that the store's
                                // country has no price row.
                                item.StoreItemPrices = null;
                            }

                        }
                        else
                        {
                            // ToList loads the item's price rows for every country, and each
                            // becomes its own StoreItemPrice with its LandId.
                            List<prislistaartiklarbutik> prislistaartiklarbutiks = citm.prislistaartiklarbutik.Where(pr => pr.artiklarkunderid == citm.id).ToList();
                            if (prislistaartiklarbutiks.Any())
                            {
                                foreach (var prislistaartiklarbutik in prislistaartiklarbutiks)
                                {
                                    BRILEVIO.Models.StoreItemPrice ingoingPrice = new BRILEVIO.Models.StoreItemPrice
                                    {
                                        BuyPrice = Convert.ToDecimal(prislistaartiklarbutik.inpris),
                                        Sellprice = prislistaartiklarbutik.utpris,
                                        LandId = prislistaartiklarbutik.landid,
                                        Id = prislistaartiklarbutik.id
                                    };
                                    item.StoreItemPrices.Add(ingoingPrice);
                                }
                            }
                            else
                            {
                                item.StoreItemPrices = null;
                            }

                        }

                        item.CatalogNumber = citm.katalognr; //GenericApplicationDataModel.DGV_PLU_CatalogNumber

                        // The description list is reset here and follows the same pattern as
                        // prices: one row for the store's country, or every row when alldetails is
                        // true.
                        item.StoreItemDescriptions = new List<BRILEVIO.Models.StoreItemDescription>();
                        if (!alldetails)
                        {
                            // The description row must match the store's country (column land) and
                            // the item id; only the first match is used.
                            varubeskrivningartiklarbutik varubeskrivningartiklarbutik = citm.varubeskrivningartiklarbutik.Where(d => d.land == landid && d.artiklarkunderid == citm.id).FirstOrDefault();
                            //GenericApplicationDataModel.DGV_PLU_Description
                            if (varubeskrivningartiklarbutik != null)
                            {
                                BRILEVIO.Models.StoreItemDescription desc = new BRILEVIO.Models.StoreItemDescription
                                {
                                    Description = varubeskrivningartiklarbutik.varubeskrivning,
                                    Id = varubeskrivningartiklarbutik.id,
                                    LandId = varubeskrivningartiklarbutik.land,
                                };
                                item.StoreItemDescriptions.Add(desc);
                            }
                            else
                            {
                                // No description for the store's country gives a null list, not an
                                // empty one.
                                item.StoreItemDescriptions = null;
                            }
                        }
                        else
                        {

                            // All description rows of the item are loaded regardless of country,
                            // one StoreItemDescription per row.
                            List<varubeskrivningartiklarbutik> varubeskrivningartiklarbutik = citm.varubeskrivningartiklarbutik.Where(d => d.artiklarkunderid == citm.id).ToList();
                            //GenericApplicationDataModel.DGV_PLU_Description
                            if (varubeskrivningartiklarbutik.Any())
                            {
                                foreach (var vari in varubeskrivningartiklarbutik)
                                {
                                    BRILEVIO.Models.StoreItemDescription desc = new BRILEVIO.Models.StoreItemDescription
                                    {
                                        Description = vari.varubeskrivning,
                                        Id = vari.id,
                                        LandId = vari.land,
                                    };
                                    item.StoreItemDescriptions.Add(desc);
                                }
                            }
                            else
                            {
                                item.StoreItemDescriptions = null;
                            }
                        }

                        // The four free-text fields are copied unchanged into Extra1 to Extra4.
                        item.Extra1 = citm.frifalt1;//GenericApplicationDataModel.DGV_PLU_Free1
                        item.Extra2 = citm.frifalt2; //GenericApplicationDataModel.DGV_PLU_Free2
                        item.Extra3 = citm.frifalt3; //GenericApplicationDataModel.DGV_PLU_Free3
                        item.Extra4 = citm.frifalt4; //GenericApplicationDataModel.DGV_PLU_Free4

                        item.Id = citm.id;
                        item.ItemId = citm.varukod; //GenericApplicationDataModel.DGV_PLU_ItemId


                        item.ItemNumber = citm.artikelnr; //GenericApplicationDataModel.DGV_PLU_ItemNumber

                        // The unit is read through citm.enheter, so the item's unit row supplies
                        // both Id and Type.
                        item.Unit = new BRILEVIO.Models.Unit { Id = citm.enheter.id, Type = citm.enheter.typ };  //GenericApplicationDataModel.DGV_PLU_EnhetskodId


                        item.StoreItemStorageAmounts = new List<StoreItemStorageAmount>();

                        // Stock rows are queried from the context for this item and only at
                        // storage spots whose kundregisterid equals customerid, so balances at
                        // other stores' spots are left out. The query is deferred: Any() and the
                        // foreach below each send it to the database.
                        var lagersaldoartiklarbutiks = hk.lagersaldoartiklarbutik.Where(s => s.artiklarkunderid == citm.id && s.lagerplatser.kundregisterid == customerid);
                        if (lagersaldoartiklarbutiks.Any())
                        {
                            foreach (var lagersaldoartiklarbutik in lagersaldoartiklarbutiks)
                            {
                                StoreItemStorageAmount itemstorage = new StoreItemStorageAmount
                                {
                                    Amount =lagersaldoartiklarbutik.lagersaldo ,
                                    Id =lagersaldoartiklarbutik.id
                                };
                                // Each balance gets its own StorageSpot built from the
                                // lagerplatser row it points to.
                                StorageSpot storageSpot = new StorageSpot
                                {

                                    CustomerId = lagersaldoartiklarbutik.lagerplatser.kundregisterid,
                                    Description = lagersaldoartiklarbutik.lagerplatser.benämning,
                                    Id = lagersaldoartiklarbutik.lagerplatser.id

                                };
                                itemstorage.StorageSpot = storageSpot;
                                item.StoreItemStorageAmounts.Add(itemstorage);
                            }
                        }
                        else
                        {
                            // No balance at this store's spots gives a null list.
                            item.StoreItemStorageAmounts = null;
                        }

                        // Supplier is always sent as null.
                        item.Supplier = null; //GenericApplicationDataModel.DGV_PLU_LeverantörId



                        // Only the value 1 counts as deleted; any other value gives false.
                        item.Deleted = citm.borttagen == 1;

                        // The department fields come from the item's varugrupperbutik row.
                        department.Account = citm.varugrupperbutik.konto; //GenericApplicationDataModel.DGV_PLU_AvdelningUtanförLand
                        department.StoreId = citm.varugrupperbutik.kundid;// kundid
                        department.Id = citm.varugrupperbutik.id; //Id på varugrupp id
                        department.IncomeAccount = citm.varugrupperbutik.ikonto;//IKONTO








                        if (!alldetails)
                        {
                           department.StoreDepartmentNames = new List<BRILEVIO.Models.StoreDepartmentName>();

                            BRILEVIO.Models.StoreDepartmentName storeDepartmentName = new StoreDepartmentName();
                            // The name row must match the store's country and have
                            // varugrupperkundid equal to both the department id and
                            // citm.varugrupp, so a name is found only when those two ids are the
                            // same.
                            var name = citm.varugrupperbutik.benamningvarugrupperbutik.Where(nam => nam.land == landid && nam.varugrupperkundid == citm.varugrupperbutik.id && nam.varugrupperkundid == citm.varugrupp).FirstOrDefault();
                            if (name != null)
                            {



                                storeDepartmentName.Id = name.id;
                                storeDepartmentName.LandId = name.land;
                                storeDepartmentName.Name = name.benamning;  //GenericApplicationDataModel.DGV_PLU_AvdelningUtanförLand
                                department.StoreDepartmentNames.Add(storeDepartmentName);
                            }

                            else
                            {
                                department.StoreDepartmentNames = null;
                            }
                        }
                        else
                        {
                            department.StoreDepartmentNames = new List<BRILEVIO.Models.StoreDepartmentName>();

                            // In the all-details branch, names are queried from the context by
                            // citm.varugrupp alone, for every country. The query is deferred, so
                            // Any() and the foreach each run it.
                            var names = hk.benamningvarugrupperbutik.Where(nam => nam.varugrupperkundid == citm.varugrupp);
                            if (names.Any())
                            {
                                foreach (var na in names)
                                {

                                    BRILEVIO.Models.StoreDepartmentName storeDepartmentName = new StoreDepartmentName
                                    {
                                        Id = na.id,
                                        LandId = na.land,
                                        Name = na.benamning
                                    };
                                    department.StoreDepartmentNames.Add(storeDepartmentName);
                                }
                            }


                            else
                            {
                                department.StoreDepartmentNames = null;
                            }


                        }


                        // Only forsaljning equal to 1 gives Sales true; every other value gives
                        // false.
                        if (citm.varugrupperbutik.forsaljning == 1) //GenericApplicationDataModel.DGV_PLU_Forsaljning
                        {
                            department.Sales = true;
                        }
                        else
                        {
                            department.Sales = false;
                        }

                        department.SalesAccount = citm.varugrupperbutik.fkonto;
                        department.SpcsAccount = citm.varugrupperbutik.spcskonto;



                        if (!alldetails)
                        {

                            department.StoreDepartmentVats = new List<BRILEVIO.Models.StoreDepartmentVat>();
                            // The department's VAT link is kept only when its moms row has the
                            // store's country; FirstOrDefault takes the first such link.
                            var vat = hk.varugrupperbutikmoms.Where(v => v.varugruppkunderid == citm.varugrupperbutik.id && v.moms.landid == landid).FirstOrDefault();
                            if (vat != null)
                            {

                                // Vat carries the moms row's id, country and rate, and
                                // StoreDepartmentVat wraps it with the id of the link row.
                                BRILEVIO.Models.Vat v = new Vat();

                                BRILEVIO.Models.StoreDepartmentVat mom = new StoreDepartmentVat
                                {

                                    Id = vat.id
                                };
                                v.Id = vat.moms.id;
                                v.LandId = vat.moms.landid;
                                v.VatValue = vat.moms.moms1; //GenericApplicationDataModel.DGV_PLU_HghMomsSats   

                                mom.Vat = v;

                                department.StoreDepartmentVats.Add(mom);

                            }

                            else
                            {
                                department.StoreDepartmentVats = null;
                            }
                        }
                        else
                        {

                            // All VAT links of the department are loaded, whatever the country of
                            // their moms rows.
                            List<varugrupperbutikmoms> vats = hk.varugrupperbutikmoms.Where(v => v.varugruppkunderid == citm.varugrupperbutik.id).ToList();
                            if (vats.Any())
                            {
                                // The list is created only when rows exist; with no rows
                                // StoreDepartmentVats is not assigned at all.
                                department.StoreDepartmentVats = new List<BRILEVIO.Models.StoreDepartmentVat>();
                                foreach (varugrupperbutikmoms vat in vats)
                                {

                                    BRILEVIO.Models.Vat v = new Vat();

                                    BRILEVIO.Models.StoreDepartmentVat mom = new StoreDepartmentVat
                                    {

                                        Id = vat.id
                                    };
                                    v.Id = vat.moms.id;
                                    v.LandId = vat.moms.landid;
                                    v.VatValue = vat.moms.moms1; //GenericApplicationDataModel.DGV_PLU_HghMomsSats   

                                    mom.Vat = v;

                                    department.StoreDepartmentVats.Add(mom);
                                }



                            }

                        }



                        // Only vmb equal to 1 gives Vmb true.
                        if (citm.varugrupperbutik.vmb == 1) //GenericApplicationDataModel.DGV_PLU_VarugruppVmbId
                        {
                            department.Vmb = true;
                        }
                        else
                        {
                            department.Vmb = false;
                        }


                        item.StoreDepartment = department;


                        // 200 with the fully built item as the body, serialized by the content
                        // negotiation of Web API.
                        return Request.CreateResponse(HttpStatusCode.OK, item);
                    }
                    else
                    {
                        string message = string.Format("StoreItem with id = {0} not found", itemid);
                        HttpError err = new HttpError(message);
                        return Request.CreateResponse(HttpStatusCode.NotFound, err);
                    }
                }
                else
                {

                    // Unlike the item message, this one does not include the requested id.
                    string message = string.Format("No Store with given id exists in database.");
                    HttpError err = new HttpError(message);
                    return Request.CreateResponse(HttpStatusCode.NotFound, err);
                }
            }
        }
    }
}
