/*
 * Builds receipt data for the API from the sale tables. Each Get action picks a set of forsaljning
 * rows and maps each one to a Sales model. GetSalesDepartmentsFromId fills the departments of each
 * sale, and GetSalesItemFromDepartmentId attaches one item to each department. All reads go
 * through the shared context _hk, so a request runs one sales query plus further queries for each
 * sale and each department. The country of each sale's store is passed down so that names, VAT and
 * prices are chosen for that country. An empty result comes back as null rather than an empty list
 * at every level.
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
using Receipt = BRILEVIO.Entities.forsaljning;

namespace BRILEVIO.Controllers
{
	public class OldReceiptsController : ApiController
    {
        /// <summary>
        /// Created with the controller instance and used for every read by both actions and both
        /// helpers.
        /// </summary>
        private FENNENOREntities _hk = new FENNENOREntities();

        public HttpResponseMessage Get(bool customers)
        {
            try
            {
                IQueryable<Receipt> sales;
                // When customers is true, the sales chosen are those whose kundid equals -1.
                // Otherwise the sales chosen are those that no betalningstyp row points at through
                // forsaljningid. The filter stays an IQueryable, so it runs in the database.
                if (customers)
                    sales = _hk.forsaljning.Where(k => k.kundid == -1);
                else
                    sales = _hk.forsaljning.Where(k => !_hk.betalningstyp.Any(b => b.forsaljningid == k.id));

                List<Sales> list;
                // Any() sends its own query before the foreach runs the query again. When nothing
                // matches, list stays null and the response is 200 with a null body, not an empty
                // array.
                if (sales.Any())
                {
                    list = new List<Sales>();
                    foreach (var s in sales )
                    {
                        // Trim runs on sign and terminalid for every row. A null in either throws
                        // inside the try, and the whole response becomes a 500.
                        var sal = new Sales()
                        {
                            Clerk = s.sign.Trim(),
                            StoreId = s.butiksid,
                            Id = s.id,
                            ReceiptNumber = s.kvittonr,
                            SalesDate = s.salddatum,
                            CashRegisterDate = s.kassadatum,
                            TerminalId = s.terminalid.Trim(),
                            SalesDepartments = GetSalesDepartmentsFromId(s.id, s.butikregister.region.land)
                        };
                        list.Add(sal);
                    }
                }
                else list = null;
                return Request.CreateResponse(HttpStatusCode.OK, list);
            }
            catch (Exception e)
            {
                // Logs the flag value as context, with 0 where the store-filtered overload passes
                // butiksId, then returns the exception data with status 500.
                ErrorHelper.SaveExceptionToServer("Customers: " + customers, e, 0);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(e));
            }
        }

        /// <summary>
        /// Works the same as the other Get, but both filters also require butiksid to equal
        /// butiksId.
        /// </summary>
        public HttpResponseMessage Get(bool customers, int butiksId)
        {
            try
            {
                IQueryable<Receipt> sales;
                if (customers)
                    sales = _hk.forsaljning.Where(k => k.kundid == -1 && k.butiksid == butiksId);
                else
                    sales = _hk.forsaljning.Where(k => !_hk.betalningstyp.Any(b => b.forsaljningid == k.id) && k.butiksid == butiksId );

                List<Sales> list;
                if (sales.Any())
                {
                    list = new List<Sales>();
                    foreach (var s in sales)
                    {
                        var sal = new Sales()
                            {
                                Clerk = s.sign.Trim(),
                                StoreId = s.butiksid,
                                Id = s.id,
                                ReceiptNumber = s.kvittonr,
                                SalesDate = s.salddatum,
                                CashRegisterDate = s.kassadatum,
                                TerminalId = s.terminalid.Trim(),
                                SalesDepartments = GetSalesDepartmentsFromId(s.id, s.butikregister.region.land)
                            };
                        list.Add(sal);
                    }
                }
                else list = null;
                return Request.CreateResponse(HttpStatusCode.OK, list);
            }
            catch (Exception e)
            {
                ErrorHelper.SaveExceptionToServer("Customers:" + customers, e, butiksId);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(e));
            }
        }

        /// <summary>
        /// Maps each forsaljningvarugrupper row of sale id to a SalesDepartment, with text and VAT
        /// for country landid. Returns null when the sale has no rows.
        /// </summary>
        private List<SalesDepartment> GetSalesDepartmentsFromId(int id, int landid)
        {
            var deparments = _hk.forsaljningvarugrupper.Where(depts => depts.forsaljningid == id);
            if (deparments.Any())
            {
                var list = new List<SalesDepartment>();
                foreach (var d in deparments)
                {
                    // Vmb is false only when vmb is 0: null gives true, 0 gives false and 2 gives
                    // true. A missing name for the country becomes an empty string before Trim.
                    // Vat takes the first moms1 whose tax row belongs to the country, or the
                    // type's default if there is none. A null inpris becomes 0.
                    list.Add(new SalesDepartment()
                        {
                            Account = d.varugrupperbutik.fkonto,
                            Amount = d.antal,
                            Discount = d.rabatt,
                            GruppId = d.varugrupperbutik.gruppid,
                            IncomeAccount = d.varugrupperbutik.ikonto,
                            Name = (d.varugrupperbutik.benamningvarugrupperbutik.Where(n => n.land == landid).Select(n => n.benamning).FirstOrDefault() ?? "").Trim(),
                            SalesAccount = d.varugrupperbutik.fkonto,
                            SalesId = id,
                            SalesNetAmount = d.nettobelopp,
                            SalesVatAmount = d.momsbelopp,
                            SalesQty = d.antal,
                            SpcsAccount = d.varugrupperbutik.spcskonto,
                            Vmb = d.varugrupperbutik.vmb != 0 || d.varugrupperbutik.vmb == null ? true : false,
                            Vat = d.varugrupperbutik.varugrupperbutikmoms.Where( v => v.moms.landid == landid ).Select( v => v.moms.moms1 ).FirstOrDefault(),
                            SalesItem = GetSalesItemFromDepartmentId(d.id, landid),
                            BuyPrice = d.inpris ?? 0 
                        });
                }
                return list;
            }
            return null;
        }

        /// <summary>
        /// Uses only the first forsaljningartiklar row of department row id. Returns null when that
        /// row is missing or its artiklarbutikid matches no article.
        /// </summary>
        private SalesItem GetSalesItemFromDepartmentId(int id, int landid)
        {
            var item = _hk.forsaljningartiklar.Where(itm => itm.forsaljningvarugruppid == id).FirstOrDefault();
            if (item!=null)
            {
                var art = _hk.artiklarbutik.Where(i => i.id == item.artiklarbutikid).FirstOrDefault();
                if (art!=null)
                {
                    // Prices come from the first price-list row for landid, and Convert.ToDecimal
                    // turns a missing row into 0. Description falls back to an empty string, but
                    // the free fields and artikelnr are trimmed directly, so a null in any of them
                    // throws.
                    SalesItem sitem = new SalesItem()
                      {
                          Barcode = art.streckkod ?? "",
                          Id = art.id,
                          BuyPrice = Convert.ToDecimal(art.prislistaartiklarbutik.Where(bp => bp.landid == landid).Select(bp => bp.inpris).FirstOrDefault()),
                          SellPrice = Convert.ToDecimal(art.prislistaartiklarbutik.Where(bp => bp.landid == landid).Select(bp => bp.utpris).FirstOrDefault()),
                          CatalogNumber = art.katalognr,
                          Description = (art.varubeskrivningartiklarbutik.Where(desc => desc.land == landid).Select(desc => desc.varubeskrivning).FirstOrDefault() ?? "").Trim(),
                          Extra1 = art.frifalt1.Trim(),
                          Extra2 = art.frifalt2.Trim(),
                          Extra3 = art.frifalt3.Trim(),
                          Extra4 = art.frifalt4.Trim(),
                          ItemId = art.id,
                          ItemNumber = art.artikelnr.Trim(),
                          StorageAmount = 0,
                          Supplier = null,
                          Unit = new Unit() { Id = art.enheter.id, Type = art.enheter.typ },
                      };
                    return sitem;
                }
            }
            return null;
        }
    }
}
