/*
 * Imports point-of-sale sales into the Entity Framework context and reads stored sales back as
 * model objects. SaveSales goes through each incoming sale and skips receipt numbers already
 * stored for that store. For the rest it finds or creates the customer and the clerk, then adds
 * the sale header, its department lines, optional item lines with stock updates, bonus points and
 * payments, and commits them with one SaveChanges per sale. If one sale fails, its pending changes
 * are discarded and the failure is logged, sometimes as a missing receipt or invoice, and the loop
 * moves on to the next sale. The read methods map entities through GetSale, which opens further
 * contexts to load department lines and items.
 */
using BRILEVIO.Entities;
using BRILEVIO.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.Linq;
using System.Net;
using System.Net.Http;

namespace BRILEVIO.Controllers.HelpClasses
{
    /// <summary>
    /// Holds only static methods. Each public method opens its own FENNENOREntities context, and
    /// the private helpers work on the context passed to them.
    /// </summary>
    public class SalesHelper
    {
        /// <summary>
        /// Responds BadRequest only for a null list. Responds InternalServerError when an exception
        /// escapes the per-sale handling, for example from creating the context, reading itemConfig
        /// or looking up the store. Otherwise it responds OK with the collected messages, even if
        /// some sales failed.
        /// </summary>
        public static HttpResponseMessage SaveSales(IEnumerable<Models.Sales> sales)
        {
            // Collects duplicate-receipt notes and validation messages, and the final summary is
            // appended to it at the end.
            string returnResult = "";

            // These three receipt numbers exist only for diagnostic text. They let error messages
            // show the current receipt and the two receipts before it.
            int reciept = 0;
            int lastReciept = 0;
            int lastLastReciept = 0;

            // Holds the last non-zero store seen and is never reset, so a later null or zero-store
            // sale is logged with the previous sale's store id.
            int storeId = 0;

            // Counts only sales whose SaveChanges succeeded, and it drives the choice of summary
            // text at the end.
            int successCount = 0;

            try
            {
                if (sales != null)
                {
                    using (FENNENOREntities hk = new FENNENOREntities())
                    {
                        // Reads the first configuration row, or null, once for the whole batch.
                        // When its inpris flag is set, item lines take their buy price from the
                        // regional price list.
                        var itemConfig = hk.artiklarregion_ignoreraattribut.Select(a => a).FirstOrDefault();

                        foreach (var saleTemp in sales)
                        {
                            // The history shifts at the start of every iteration. For receipts 10,
                            // 11 and then a null sale, the third pass has lastLastReciept 10,
                            // lastReciept 11 and reciept 0, because it is reset before the null
                            // check.
                            lastLastReciept = lastReciept;
                            lastReciept = reciept;
                            reciept = 0;

                            // A null sale or a store id of 0 does not throw. It is logged in the
                            // else branch and skipped, and it is not counted.
                            if (saleTemp != null && saleTemp.StoreId != 0)
                            {
                                storeId = saleTemp.StoreId;
                                // The store row is used only for its regionid in the buy-price
                                // lookup. It is read outside the inner try, so a failure here goes
                                // to the outer catch and ends the whole call.
                                var store = hk.butikregister.FirstOrDefault(b => b.id == storeId);

                                // The receipt is set before the inner try so the catch blocks can
                                // report it. Its sign picks the catch branch: a positive value
                                // records a missing receipt, a negative one a missing invoice.
                                reciept = saleTemp.ReceiptNumber;

                                try
                                {
                                    // Check if reciept is already saved
                                    var reciepts = hk.forsaljning.Where(f => f.kvittonr == saleTemp.ReceiptNumber && f.butiksid == saleTemp.StoreId);

                                    // A sale is a duplicate when it has the same kvittonr and
                                    // butiksid. The query is deferred, so it runs here for Any and
                                    // again twice when the duplicate message is built.
                                    if (!reciepts.Any())
                                    {
                                        // Stays null for a sale without StoreCustomer. Such a sale
                                        // is saved with no customer and earns no bonus.
                                        kundregister newCustomer = null;

                                        // Create new customer
                                        if (saleTemp.StoreCustomer != null)
                                        {
                                            // The customer is matched by customer number within
                                            // the same store, so equal numbers in different stores
                                            // are different customers.
                                            newCustomer = hk.kundregister.Where(k => k.kundnr == saleTemp.StoreCustomer.CustomerNumber && k.butiksid == saleTemp.StoreId).FirstOrDefault();

                                            if (newCustomer == null)
                                            {
                                                // The new customer and its bonus card are only added
                                                // to the context. They are committed together with
                                                // the sale, or discarded with it.
                                                newCustomer = StoreCustomerHelper.CreateStoreCustomer(hk, saleTemp.StoreCustomer);

                                                hk.kundregister.Add(newCustomer);
                                                hk.bonuskort.Add(StoreCustomerHelper.CreateNewBonusCard(hk, newCustomer));

                                            }
                                            else
                                            {
                                                // Update customer info
                                                StoreCustomerHelper.UpdateCustomer(hk, newCustomer, saleTemp.StoreCustomer);
                                            }
                                        }

                                        // The clerk is matched by trimmed signature within the
                                        // store, so saleTemp.Clerk must not be null.
                                        var user = hk.anvandare.Where(u => u.signatur.Trim() == saleTemp.Clerk.Trim() && u.butikregisterid == saleTemp.StoreId).FirstOrDefault();

                                        if (user == null)
                                            {
                                            // An unknown clerk gets a placeholder user with empty
                                            // text fields and pckassaid 0. It is added to the
                                            // context and saved with the sale.
                                            user = new anvandare()
                                            {
                                                butikregisterid = saleTemp.StoreId,
                                                epost = "",
                                                namn = "",
                                                losenord = "",
                                                pckassaid = 0,
                                                signatur = saleTemp.Clerk.Trim(),
                                                kort = "",
                                                anvandarnamn = ""
                                            };
                                            hk.anvandare.Add(user);
                                        }

                                        // Both register dates are converted to local time, while
                                        // inkommen is stamped in UTC. sign keeps the untrimmed
                                        // Clerk, whereas the user's signatur is trimmed.
                                        var forsaljning = new forsaljning()
                                        {
                                            salddatum = saleTemp.SalesDate.ToLocalTime(),
                                            kassadatum = saleTemp.CashRegisterDate.ToLocalTime(),
                                            butiksid = saleTemp.StoreId,
                                            kundregister = newCustomer,
                                            kvittonr = saleTemp.ReceiptNumber,
                                            anvandare = user,
                                            sign = saleTemp.Clerk,
                                            terminalid = saleTemp.TerminalId,
                                            inkommen = DateTime.UtcNow
                                        };

                                        // Nothing reaches the database yet. Every Add in this
                                        // iteration stays pending in hk until SaveChanges.
                                        hk.forsaljning.Add(forsaljning);
                                        reciept = saleTemp.ReceiptNumber;

                                        // Sums the rounded net amount times quantity over all
                                        // lines. For lines of net 12.34567 with quantity 2 and net
                                        // 5 with quantity 1, the total is 12.3457 × 2 + 5 =
                                        // 29.6914.
                                        decimal bonus = 0;

                                        // Scoped to one sale. The DB query below cannot see a
                                        // group that was added but not yet saved, so this variable
                                        // stops a second -1 line in the same sale from creating
                                        // the group twice.
                                        varugrupperbutik giftCardGroup = null;

                                        // SalesDepartments is iterated without a null check. A
                                        // null collection throws and lands in the general catch.
                                        foreach (var departmentsale in saleTemp.SalesDepartments)
                                        {
                                            // Group id -1 is the gift-card department. It is
                                            // created once per store: on the first such line when
                                            // no stored row exists, together with its name row for
                                            // land 1.
                                            if (departmentsale.GruppId == -1)
                                            {
                                                var pGroup = hk.varugrupperbutik.Where(vgb => vgb.gruppid == -1 && vgb.kundid == saleTemp.StoreId);
                                                if (giftCardGroup == null && !pGroup.Any())
                                                {
                                                    var varugruppbutik = new varugrupperbutik()
                                                    {
                                                        gruppid = -1,
                                                        kundid = saleTemp.StoreId,
                                                        forsaljning = 0,
                                                        konto = "",
                                                        ikonto = "",
                                                        fkonto = "",
                                                        vmb = 0,
                                                        spcskonto = ""
                                                    };

                                                    hk.varugrupperbutik.Add(varugruppbutik);
                                                    giftCardGroup = varugruppbutik;

                                                    var benamningvarugruppbutik = new benamningvarugrupperbutik()
                                                    {
                                                        varugrupperbutik = varugruppbutik,
                                                        benamning = "Presentkort",
                                                        land = 1
                                                    };

                                                    hk.benamningvarugrupperbutik.Add(benamningvarugruppbutik);
                                                }
                                            }

                                            // GetVarugruppButikId returns 0 when no group row
                                            // matches. Amounts are rounded to 4 decimals, and
                                            // inpris starts as the register's buy price.
                                            var forsaljningvarugrupper = new forsaljningvarugrupper()
                                            {
                                                antal = departmentsale.SalesQty,
                                                forsaljning = forsaljning,
                                                artikelid = 0,
                                                momsbelopp = Math.Round(departmentsale.SalesVatAmount, 4),
                                                nettobelopp = Math.Round(departmentsale.SalesNetAmount, 4),
                                                rabatt = departmentsale.Discount,
                                                varugruppid = GetVarugruppButikId(hk, departmentsale.GruppId, saleTemp.StoreId),
                                                inpris = departmentsale.BuyPrice
                                            };
                                            // For a gift-card group created in this same sale the
                                            // stored id is not yet known. Setting the navigation
                                            // property ties the line to the pending row instead.
                                            if (departmentsale.GruppId == -1 && giftCardGroup != null)
                                            {
                                                forsaljningvarugrupper.varugrupperbutik = giftCardGroup;
                                            }
                                            hk.forsaljningvarugrupper.Add(forsaljningvarugrupper);
                                            // Uses the same 4-decimal rounding as nettobelopp, so
                                            // the bonus matches the stored net amounts times
                                            // quantity.
                                            bonus += (Math.Round(departmentsale.SalesNetAmount, 4) * departmentsale.SalesQty);

                                            // Item rows, the regional buy price and the stock
                                            // update apply only to lines that carry a SalesItem.
                                            if (departmentsale.SalesItem != null)
                                            {
                                                if (itemConfig != null)
                                                {
                                                    // The price is looked up by item number in the
                                                    // store's region. If no price is found, the line
                                                    // keeps the buy price sent by the register.
                                                    if (itemConfig.inpris.Value)
                                                    {
                                                        var iPrice = hk.prislistaartiklarregion.Where(a => a.artiklarregion.artikelnr == departmentsale.SalesItem.ItemNumber && a.regionid == store.regionid);
                                                        var iBuyPrice = iPrice.Select(a => a.inpris).FirstOrDefault();
                                                        if (iBuyPrice != null)
                                                        {
                                                            forsaljningvarugrupper.inpris = iBuyPrice;
                                                        }
                                                    }
                                                }

                                                // Returns 0 when no store item has this varukod. The
                                                // item row is still added with that id.
                                                int item = GetArtiklarButikId(hk, departmentsale.SalesItem.ItemId, saleTemp.StoreId);

                                                var salesItem = new forsaljningartiklar()
                                                {
                                                    forsaljningvarugrupper = forsaljningvarugrupper,
                                                    artiklarbutikid = item
                                                };

                                                hk.forsaljningartiklar.Add(salesItem);

                                                // Overwrites the stock balance with the
                                                // StorageAmount reported by the register; it does
                                                // not subtract the sold quantity.
                                                UpdateStock(hk, departmentsale.SalesItem, saleTemp.StoreId, item);
                                            }
                                        }

                                        // Update bonus
                                        if (newCustomer != null && newCustomer.bonuskort != null)
                                        {
                                            // The points change is pending like everything else
                                            // and is committed only with the sale.
                                            newCustomer.bonuskort.poang += bonus;
                                        }
                                        else if (newCustomer != null && newCustomer.bonuskort == null)
                                        {
                                            // A known customer without a bonus card aborts the
                                            // whole sale. The failure is logged with the sale and
                                            // customer ids, the pending changes are discarded, and
                                            // the sale is not counted.
                                            ErrorHelper.SaveExceptionToServer(new ErrorLog()
                                            {
                                                StoreID = storeId,
                                                Message = string.Format("SaleId:{0}, CustomerId: {1} Could not save sale, customer bonuscard does not exist.", saleTemp.Id, newCustomer.id),
                                                DateLogged = DateTime.Now
                                            });

                                            // The same hk serves the next sale's SaveChanges, so
                                            // this sale's pending changes are discarded before the
                                            // loop continues.
                                            DatabaseHelper.DiscardChanges(hk);
                                            continue;
                                        }

                                        // Payments are optional. Each one becomes a row whose
                                        // method id is the enum value cast to int.
                                        if (saleTemp.Payments != null)
                                        {
                                            foreach (var p in saleTemp.Payments)
                                            {
                                                var pForsMet = new betalningstyp()
                                                {
                                                    forsaljning = forsaljning,
                                                    betalningsmetodid = (int)p.PaymentMethod,
                                                    summa = p.Amount
                                                };

                                                hk.betalningstyp.Add(pForsMet);
                                            }
                                        }

                                        // This is the single commit for the customer, user, group,
                                        // lines, items, stock, bonus and payments of this sale.
                                        hk.SaveChanges();
                                        successCount++;

                                        // Runs once per saved sale, after the commit and the
                                        // count. It passes the register date formatted with
                                        // DefaultDate.
                                        hk.InsertStatisticSale(saleTemp.StoreId, saleTemp.CashRegisterDate.ToString(Models.Helpers.DateTimeFormat.DefaultDate));
                                    }
                                    else
                                    {
                                        // A duplicate is reported in the response text only. It is
                                        // not logged as an error and not counted.
                                        returnResult += string.Format("Kvitto med kvittonr {0} och butiksid {1} finns redan.", reciepts.FirstOrDefault().kvittonr, reciepts.FirstOrDefault().butiksid);
                                    }
                                }
                                catch (DbEntityValidationException dbException)
                                {
                                    // The message starts with the receipt history, but each
                                    // validation error then replaces it, so only the last one is
                                    // logged. The response text gets every message joined.
                                    ErrorLog error = new ErrorLog()
                                    {
                                        StoreID = storeId,
                                        Message = string.Format("DbEntityValidationException. RecieptNumber: {0}, LastRecieptNumber: {1}, LastLastRecieptNumber: {2}", reciept, lastReciept, lastLastReciept),
                                        Exception = dbException.Message,
                                        InnerException = dbException.InnerException == null ? "" : dbException.InnerException.Message,
                                        StackTrace = dbException.StackTrace
                                    };

                                    foreach (var entityValidationErrors in dbException.EntityValidationErrors)
                                    {
                                        foreach (var validationError in entityValidationErrors.ValidationErrors)
                                        {
                                            returnResult += validationError.ErrorMessage;
                                            error.Message = validationError.ErrorMessage;
                                        }
                                    }
                                    ErrorHelper.SaveExceptionToServer(error);
                                    DatabaseHelper.DiscardChanges(hk);
                                    continue;
                                }
                                catch (Exception ex)
                                {
                                    // Here reciept holds this sale's receipt number, which tells
                                    // whether a missing receipt, a missing invoice or a plain log
                                    // entry is written.
                                    if (storeId != 0 && reciept > 0)
                                    {
                                        MissingRecieptsHelper.SaveMissingReciept(storeId, reciept);
                                        ErrorHelper.SaveExceptionToServer(string.Format("RecieptNumber: {0}", reciept), ex, storeId);
                                    }
                                    else if (storeId != 0 && reciept < 0)
                                    {
                                        // Joins the messages of the whole inner-exception chain
                                        // with no separator. For example, an outer exception with
                                        // inner messages "A" and then "B" yields "A" + "B" = "AB".
                                        string endInnerException = "";
                                        var inn = ex.InnerException;
                                        if (inn != null)
                                        {
                                            endInnerException += inn.Message;
                                            while (inn.InnerException != null)
                                            {
                                                inn = inn.InnerException;
                                                endInnerException += inn.Message;
                                            }
                                        }

                                        string cmt = ex.Message + " | " + endInnerException;

                                        // The negative receipt is stored as a positive invoice
                                        // number: -42 becomes 42. The invoice time is taken from
                                        // the register date.
                                        MissingInvoice missingInvoice = new MissingInvoice()
                                        {
                                            StoreId = storeId,
                                            InvoiceNumber = reciept * -1,
                                            Comment = cmt
                                        };

                                        if (saleTemp != null)
                                        {
                                            missingInvoice.InvoiceDateTime = saleTemp.CashRegisterDate;
                                        }

                                        MissingInvoicesHelper.SaveMissingInvoice(missingInvoice);

                                        ErrorHelper.SaveExceptionToServer(string.Format("InvoiceNumber: {0}", reciept), ex, storeId);
                                    }
                                    else
                                    {
                                        ErrorHelper.SaveExceptionToServer(string.Format("RecieptNumber: {0}, LastRecieptNumber: {1}, LastLastRecieptNumber: {2}", reciept, lastReciept, lastLastReciept), ex, storeId);
                                    }
                                    // Discards every pending change of the failed sale before the
                                    // next iteration, as in the other failure paths.
                                    DatabaseHelper.DiscardChanges(hk);
                                    continue;
                                }
                            }
                            else
                            {
                                // storeId still holds the previous valid sale's store, or 0 if
                                // there was none.
                                ErrorHelper.SaveExceptionToServer(new Exception(string.Format("SalesController: Sale is null or StoreId = 0. RecieptNumber: {0} LastRecieptNumber: {1}, LastLastRecieptNumber: {2}", reciept, lastReciept, lastLastReciept)), storeId);
                            }
                        }
                    }
                }
                else
                {
                    // With no format arguments this yields the literal text unchanged.
                    returnResult = string.Format("Sales list is null!");

                    return new HttpResponseMessage(HttpStatusCode.BadRequest)
                    {
                        Content = new StringContent(returnResult)
                    };
                }
            }
            catch (Exception ex)
            {
                // Ends the whole call. Sales already committed earlier in the batch stay saved,
                // and no further sales are processed.
                if (storeId != 0 && reciept > 0)
                {
                    MissingRecieptsHelper.SaveMissingReciept(storeId, reciept);
                }
                else if (storeId != 0 && reciept < 0)
                {
                    string endInnerException = "";
                    var inn = ex.InnerException;
                    if (inn != null)
                    {
                        endInnerException += inn.Message;
                        while (inn.InnerException != null)
                        {
                            inn = inn.InnerException;
                            endInnerException += inn.Message;
                        }
                    }

                    string cmt = ex.Message + " | " + endInnerException;

                    // Here InvoiceNumber takes reciept as it is, and no InvoiceDateTime is set.
                    MissingInvoice missingInvoice = new MissingInvoice()
                    {
                        StoreId = storeId,
                        InvoiceNumber = reciept,
                        Comment = cmt
                    };

                    MissingInvoicesHelper.SaveMissingInvoice(missingInvoice);
                }
                else
                {
                    ErrorHelper.SaveExceptionToServer(string.Format("RecieptNumber: {0}, LastRecieptNumber: {1}, LastLastRecieptNumber: {2}", reciept, lastReciept, lastLastReciept), ex, storeId);
                }

                // The response body is built by ErrorHelper.GetExceptionData from the receipt
                // history and the exception.
                returnResult = ErrorHelper.GetExceptionData(string.Format("RecieptNumber: {0} LastRecieptNumber: {1}, LastLastRecieptNumber: {2}", reciept, lastReciept, lastLastReciept), ex);

                return new HttpResponseMessage(HttpStatusCode.InternalServerError)
                {
                    Content = new StringContent(returnResult)
                };
            }

            // reciept holds the receipt of the last sale processed, which is not always the one
            // saved. For example, if the first of two sales is saved and the second is a
            // duplicate, the text names the second receipt.
            if (successCount == 1)
            {
                returnResult += string.Format("Receiptnumber " + reciept + " created.");
                return new HttpResponseMessage(HttpStatusCode.OK)
                {
                    Content = new StringContent(returnResult)
                };
            }
            else if (successCount == 0)
            {
                returnResult += string.Format("Receiptnumber " + reciept + " not created.");
                return new HttpResponseMessage(HttpStatusCode.OK)
                {
                    Content = new StringContent(returnResult)
                };
            }
            // With two or more saves, for example 3 of 4, the text ends with "3 sales created."
            returnResult = returnResult + successCount + " sales created.";

            return new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent(returnResult)
            };
        }

        /// <summary>
        /// Both date bounds are inclusive on kassadatum. Returns null rather than an empty list
        /// when nothing matches. GetSale runs while the query is being enumerated and opens more
        /// contexts for each sale.
        /// </summary>
        public static IEnumerable<Models.Sales> GetSales(int storeid, DateTime startdate, DateTime enddate)
        {
            using (FENNENOREntities hk = new FENNENOREntities())
            {
                var sales = hk.forsaljning.Where(f => f.butiksid == storeid && f.kassadatum >= startdate && f.kassadatum <= enddate);

                if (!sales.Any()) return null;

                var returnList = new List<Models.Sales>();

                foreach (var sale in sales)
                {
                    returnList.Add(GetSale(sale));
                }

                return returnList;
            }
        }

        /// <summary>
        /// Same range filter as the store overload, but across every store. It likewise returns
        /// null when nothing matches.
        /// </summary>
        public static IEnumerable<Models.Sales> GetSales(DateTime startdate, DateTime enddate)
        {
            using (FENNENOREntities hk = new FENNENOREntities())
            {
                var sales = hk.forsaljning.Where(f => f.kassadatum >= startdate && f.kassadatum <= enddate);
                if (!sales.Any()) return null;

                var returnList = new List<Models.Sales>();
                foreach (var sale in sales)
                {
                    returnList.Add(GetSale(sale));
                }

                return returnList;
            }
        }

        /// <summary>
        /// Returns null when the store has no sales; otherwise it maps every sale of the store.
        /// </summary>
        public static IEnumerable<Models.Sales> GetSalesByStore(int storeId)
        {
            using (FENNENOREntities hk = new FENNENOREntities())
            {
                var sales = hk.forsaljning.Where(f => f.butiksid == storeId);
                if (!sales.Any()) return null;

                var returnList = new List<Models.Sales>();
                foreach (var sale in sales)
                {
                    returnList.Add(GetSale(sale));
                }

                return returnList;
            }
        }

        /// <summary>
        /// Takes receipts strictly above lastReciept, so 100 yields 101, 102 and so on, sorted
        /// ascending after mapping. Returns null when there are none.
        /// </summary>
        public static List<Models.Sales> GetLatestSalesByStore(int storeid, int lastReciept)
        {
            using (FENNENOREntities hk = new FENNENOREntities())
            {
                var sales = hk.forsaljning.Where(f => f.butiksid == storeid && f.kvittonr > lastReciept);
                if (!sales.Any()) return null;

                var returnList = new List<Models.Sales>();
                foreach (var sale in sales)
                {
                    returnList.Add(GetSale(sale));
                }

                return returnList.OrderBy(x => x.ReceiptNumber).ToList();
            }
        }

        /// <summary>
        /// Reads navigation properties such as butikregister.region.land, kundregister and
        /// betalningstyp. That is why every caller invokes it inside its own using block, while the
        /// entity's context is open.
        /// </summary>
        public static Models.Sales GetSale(forsaljning forsaljning)
        {
            var sale = new Models.Sales()
            {
                Clerk = forsaljning.sign,
                StoreId = forsaljning.butiksid,
                Id = forsaljning.id,
                ReceiptNumber = forsaljning.kvittonr,
                SalesDate = forsaljning.salddatum,
                CashRegisterDate = forsaljning.kassadatum,
                TerminalId = forsaljning.terminalid,
                SalesDepartments = GetSalesDepartmentsFromId(forsaljning.id, forsaljning.butikregister.region.land),
                StoreCustomer = StoreCustomerHelper.GetCustomer(forsaljning.kundregister),
                Payments = forsaljning.betalningstyp.Select(x => new Models.Payment()
                {
                    Id = x.id,
                    SalesId = forsaljning.id,
                    PaymentMethod = (Enums.PaymentMethods)x.betalningsmetod.id,
                    Amount = x.summa
                }).ToList()
            };

            return sale;
        }

        /// <summary>
        /// Returns null when the sale has no lines. The name is the first one for landid, trimmed,
        /// or "" when missing. Vmb is true only for a non-null, non-zero value, and BuyPrice falls
        /// back to 0.
        /// </summary>
        public static List<SalesDepartment> GetSalesDepartmentsFromId(int id, int landid)
        {
            using (FENNENOREntities hk = new FENNENOREntities())
            {
                var depts = hk.forsaljningvarugrupper.Where(d => d.forsaljningid == id);
                if (!depts.Any()) return null;

                var returnList = new List<SalesDepartment>();

                foreach (var dept in depts)
                {
                    // Account and SalesAccount both come from fkonto, and Amount and SalesQty both
                    // come from antal.
                    returnList.Add(new SalesDepartment()
                    {
                        Account = dept.varugrupperbutik.fkonto,
                        Amount = dept.antal,
                        Discount = dept.rabatt,
                        GruppId = dept.varugrupperbutik.gruppid,
                        IncomeAccount = dept.varugrupperbutik.ikonto,
                        Name = (dept.varugrupperbutik.benamningvarugrupperbutik.Where(n => n.land == landid).Select(n => n.benamning).FirstOrDefault() ?? "").Trim(),
                        SalesAccount = dept.varugrupperbutik.fkonto,
                        SalesId = dept.forsaljningid,
                        SalesNetAmount = dept.nettobelopp,
                        SalesVatAmount = dept.momsbelopp,
                        SalesQty = dept.antal,
                        SpcsAccount = dept.varugrupperbutik.spcskonto,
                        Vmb = dept.varugrupperbutik.vmb == 0 || dept.varugrupperbutik.vmb == null ? false : true,
                        Vat = dept.varugrupperbutik.varugrupperbutikmoms.Where(v => v.moms.landid == landid).Select(v => v.moms.moms1).FirstOrDefault(),
                        SalesItem = GetSalesItemFromDepartmentId(dept.id, landid),
                        BuyPrice = dept.inpris ?? 0
                    });
                }

                return returnList;
            }
        }

        /// <summary>
        /// DefaultIfEmpty(0) makes a store with no sales return 0 instead of throwing on Max.
        /// </summary>
        public static int GetLastStoreReciept(int storeId)
        {
            using (FENNENOREntities hk = new FENNENOREntities())
            {
                return hk.forsaljning.Where(x => x.butiksid == storeId).Select(x => x.kvittonr).DefaultIfEmpty(0).Max();
            }
        }

        /// <summary>
        /// Only the first item row of the department line is used. Returns null when there is no
        /// item row or the store item is gone. Prices are for landid, and a missing price converts
        /// to 0.
        /// </summary>
        public static SalesItem GetSalesItemFromDepartmentId(int id, int landid)
        {
            using (FENNENOREntities hk = new FENNENOREntities())
            {
                var sitem = hk.forsaljningartiklar.Where(itm => itm.forsaljningvarugruppid == id).FirstOrDefault();
                if (sitem == null) return null;

                var item = hk.artiklarbutik.Where(i => i.id == sitem.artiklarbutikid).FirstOrDefault();
                if (item == null) return null;

                // StorageAmount is always 0 and Supplier always null here. The free-text fields
                // are trimmed, so they must not be null.
                var returnItem = new SalesItem
                {
                    Barcode = item.streckkod ?? "",
                    Id = item.id,
                    BuyPrice = Convert.ToDecimal(item.prislistaartiklarbutik.Where(bp => bp.landid == landid).Select(bp => bp.inpris).FirstOrDefault()),
                    SellPrice = Convert.ToDecimal(item.prislistaartiklarbutik.Where(bp => bp.landid == landid).Select(bp => bp.utpris).FirstOrDefault()),
                    CatalogNumber = item.katalognr,
                    Description = (item.varubeskrivningartiklarbutik.Where(desc => desc.land == landid).Select(desc => desc.varubeskrivning).FirstOrDefault() ?? "").Trim(),
                    Extra1 = item.frifalt1.Trim(),
                    Extra2 = item.frifalt2.Trim(),
                    Extra3 = item.frifalt3.Trim(),
                    Extra4 = item.frifalt4.Trim(),
                    ItemId = item.id,
                    ItemNumber = item.artikelnr.Trim(),
                    StorageAmount = 0,
                    Supplier = null,
                    Unit = new Models.Unit()
                    {
                        Id = item.enheter.id,
                        Type = item.enheter.typ
                    }
                };

                return returnItem;
            }
        }

        /// <summary>
        /// Finds the first balance row for the store item id and overwrites its balance. Without a
        /// row, it adds one at the store's first storage location. The change stays pending until
        /// the caller saves.
        /// </summary>
        private static void UpdateStock(FENNENOREntities hk, SalesItem salesItem, int storeId, int itemId)
        {
            var item = hk.lagersaldoartiklarbutik.Where(l => l.artiklarkunderid == itemId).FirstOrDefault();

            if (item != null)
            {
                item.lagersaldo = salesItem.StorageAmount;
            }
            else
            {
                var storage = hk.lagerplatser.Where(l => l.kundregisterid == storeId).FirstOrDefault();
                var storageitem = new lagersaldoartiklarbutik()
                {
                    lagerplatsid = storage.id,
                    artiklarkunderid = itemId,
                    lagersaldo = salesItem.StorageAmount
                };

                hk.lagersaldoartiklarbutik.Add(storageitem);
            }
        }

        /// <summary>
        /// Returns the id of the store's group with this gruppid, or 0 when none matches. Any
        /// exception is logged with the group id and rethrown to SaveSales' catch.
        /// </summary>
        private static int GetVarugruppButikId(FENNENOREntities hk, int gruppId, int storeId)
        {
            try
            {
                int retVal = hk.varugrupperbutik.Where(department => department.gruppid == gruppId && department.kundid == storeId).Select(department => department.id).FirstOrDefault();

                return retVal;
            }
            catch (Exception ex)
            {
                ErrorHelper.SaveExceptionToServer(string.Format("GruppID: {0}", gruppId), ex, storeId);
                throw;
            }
        }

        /// <summary>
        /// Matches on varukod, not the row id, and limits the search to items whose group belongs
        /// to the store. Returns 0 when none matches, and logs then rethrows any error.
        /// </summary>
        private static int GetArtiklarButikId(FENNENOREntities hk, int itemID, int storeId)
        {
            try
            {
                int retVal = hk.artiklarbutik.Where(item => item.varukod == itemID && item.varugrupperbutik.kundid == storeId).Select(item => item.id).FirstOrDefault();

                return retVal;
            }
            catch (Exception ex)
            {
                ErrorHelper.SaveExceptionToServer(string.Format("ItemID (varukod): {0}", itemID), ex, storeId);
                throw;
            }
        }
    }
}
