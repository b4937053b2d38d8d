/*
 * Serves authorized POST requests that report store sales statistics for a caller-given set of
 * store IDs and date range. Each action opens its own entity context for the request. Post builds
 * one row per store from sales records, converts amounts with the exchange rates valid today,
 * sorts the rows by name and appends a totals row. The other two actions read either product-group
 * lines or per-day statistics rows into RawStatistics and hand them to
 * ExchangeRateHelper.CalculateExchangeRates for conversion to the requested currency.
 */
using BRILEVIO.Controllers.HelpClasses;
using BRILEVIO.Entities;
using BRILEVIO.Models;
using BRILEVIO.Models.SalesModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace BRILEVIO.Controllers
{
    public class SalesPerStoreController : ApiController
    {
        [Authorize]
        public HttpResponseMessage Post(SalesStatisticsPost salesStatisticsPost)
        {
            using (FENNENOREntities entities = new FENNENOREntities())
            {
                // Rates are fetched once for today's date rather than for the sales period, so
                // every conversion in the loop uses the current rate whatever day the sale
                // happened.
                var validRates = ExchangeRateHelper.ValidExchangeRates(DateTime.Today);

                DateTime startDate = salesStatisticsPost.StartDate;
                DateTime endDate = salesStatisticsPost.EndDate;
                IEnumerable<int> storeRights = salesStatisticsPost.StoreIDs;

                // Only stores whose id appears in StoreIDs are reported; an empty list leaves just
                // the totals row in the response.
                var stores = entities.butikregister.Where(s => storeRights.Contains(s.id));

                var statistics = new List<SalesPerStore>();

                foreach (var store in stores)
                {
                    var storeId = store.id;
                    // The end date is exclusive here, unlike the inclusive bound in
                    // GetStatisticsCurrentDate; this query is run again by each Count and Sum
                    // below.
                    var storeSales = entities.forsaljning.Where(s => s.kassadatum >= startDate && s.kassadatum < endDate && s.butiksid == storeId);

                    // Each matching sales record counts as one customer.
                    var item = new SalesPerStore
                    {
                        StoreId = storeId,
                        StoreName = store.namn,
                        AmountOfCustomers = storeSales.Count(),
                    };

                    // The first branch applies when the store's currency matches the requested one
                    // and keeps the sums as they are. The second applies when no valid rate
                    // exists; it also keeps them unconverted but flags the row invalid. The last
                    // multiplies by the store currency's rate, so sales of 1000 at rate 0.1 become
                    // 100.
                    if (store.region.land1.valuta == salesStatisticsPost.CurrencyId)
                    {
                        // Sales sum the net amounts of product-group lines with positive quantity
                        // and refunds those with negative quantity, so zero-quantity lines count
                        // in neither. The nullable cast lets an empty set sum to null, which ??
                        // turns into 0.
                        item.SalesNetAmount = storeSales.Select(x => x.forsaljningvarugrupper.Where(w => w.antal > 0).Select(y => y.nettobelopp).Sum(y => (decimal?)y)).Sum() ?? 0;
                        item.RefundNetAmount = storeSales.Select(x => x.forsaljningvarugrupper.Where(w => w.antal < 0).Select(y => y.nettobelopp).Sum(y => (decimal?)y)).Sum() ?? 0;

                        item.ValidExchangeRate = true;
                    }
                    else if (validRates.FirstOrDefault(y => y.Currency.Id == store.region.land1.valuta) == null)
                    {
                        item.SalesNetAmount = storeSales.Select(x => x.forsaljningvarugrupper.Where(w => w.antal > 0).Select(y => y.nettobelopp).Sum(y => (decimal?)y)).Sum() ?? 0;

                        item.RefundNetAmount = storeSales.Select(x => x.forsaljningvarugrupper.Where(w => w.antal < 0).Select(y => y.nettobelopp).Sum(y => (decimal?)y)).Sum() ?? 0;

                        item.ValidExchangeRate = false;
                    }
                    else
                    {
                        item.SalesNetAmount = (storeSales.Select(x => x.forsaljningvarugrupper.Where(w => w.antal > 0).Select(y => y.nettobelopp).Sum(y => (decimal?)y)).Sum() ?? 0) * validRates.First(y => y.Currency.Id == store.region.land1.valuta).Rate;

                        item.RefundNetAmount = (storeSales.Select(x => x.forsaljningvarugrupper.Where(w => w.antal < 0).Select(y => y.nettobelopp).Sum(y => (decimal?)y)).Sum() ?? 0) * validRates.First(x => x.Currency.Id == store.region.land1.valuta).Rate;

                        item.ValidExchangeRate = true;
                    }

                    // Refunds are added to sales before dividing, so sales of 500 and a refund sum
                    // of -100 over 4 customers give 100. Zero customers yields 0 instead of a
                    // division by zero.
                    item.AverageSalesPerCustomer = item.AmountOfCustomers == 0 ? 0 : (item.SalesNetAmount + item.RefundNetAmount) / item.AmountOfCustomers;
                    item.TotalSales = item.SalesNetAmount + item.RefundNetAmount;
                    statistics.Add(item);
                }

                // Sorting happens before the totals row is added, so that row stays last.
                statistics = statistics.OrderBy(x => x.StoreName).ToList();

                // The totals row is marked by StoreId -1 and sums the per-store amounts after
                // conversion. Stores without a valid rate add their unconverted amounts, yet the
                // row's ValidExchangeRate is still set to true.
                statistics.Add(new SalesPerStore
                {
                    StoreId = -1,
                    AmountOfCustomers = statistics.Sum(x => x.AmountOfCustomers),
                    AmountOfRefundItems = statistics.Sum(x => x.AmountOfRefundItems),
                    AmountOfSalesItems = statistics.Sum(x => x.AmountOfSalesItems),
                    AverageSalesPerCustomer = statistics.Sum(x => x.AmountOfCustomers) == 0 ? 0 : (statistics.Sum(x => x.SalesNetAmount) + statistics.Sum(x => x.RefundNetAmount)) / statistics.Sum(x => x.AmountOfCustomers),
                    RefundNetAmount = statistics.Sum(x => x.RefundNetAmount),
                    SalesNetAmount = statistics.Sum(x => x.SalesNetAmount),
                    StoreName = "## Totalt",
                    TotalSales = statistics.Sum(x => x.SalesNetAmount) + statistics.Sum(x => x.RefundNetAmount),
                    ValidExchangeRate = true,
                });

                return Request.CreateResponse(HttpStatusCode.OK, statistics);
            }
        }

        [Authorize, HttpPost]
        public HttpResponseMessage GetStatisticsCurrentDate(SalesStatisticsPost salesStatisticsPost)
        {
          
            using (FENNENOREntities entities = new FENNENOREntities())
            {
                IEnumerable<int> storeRights = salesStatisticsPost.StoreIDs;
                DateTime startDateTime = salesStatisticsPost.StartDate;
                DateTime endDateTime = salesStatisticsPost.EndDate;
                // Both date bounds are inclusive here. Lines whose product group has forsaljning
                // equal to 1 or gruppid -1 are excluded. Turnover multiplies the net amount by the
                // absolute quantity, so net 20 at quantity -3 gives 60. Reciepts holds the sale id
                // of each line, so a sale with several lines appears several times. ToList runs
                // the query before conversion.
                var rawData = entities.forsaljningvarugrupper.Where(f => f.forsaljning.kassadatum >= startDateTime  &&
                                                                    f.forsaljning.kassadatum <= endDateTime &&
                                                                    storeRights.Contains(f.forsaljning.butiksid) &&
                                                                    f.varugrupperbutik.forsaljning != 1 &&
                                                                    f.varugrupperbutik.gruppid != -1)
                                                              .Select(f => new RawStatistics {
                                                                  StoreId = f.forsaljning.butiksid,
                                                                  Name = f.forsaljning.butikregister.namn,
                                                                  Reciepts = f.forsaljningid,
                                                                  Turnover = f.nettobelopp * (f.antal < 0 ? f.antal * -1 : f.antal),
                                                                  RegionId = f.forsaljning.butikregister.regionid,
                                                                  Date = f.forsaljning.kassadatum
                                                              }).ToList();
                var withCurrencyValues = ExchangeRateHelper.CalculateExchangeRates(entities, rawData, salesStatisticsPost.CurrencyId);

                return Request.CreateResponse(HttpStatusCode.OK, withCurrencyValues);
            }
        }

        [Authorize, HttpPost]
        public HttpResponseMessage GetStatisticsCurrentMonth(SalesStatisticsPost salesStatisticsPost)
        {
            using (FENNENOREntities entities = new FENNENOREntities())
            {
                var storeRights = salesStatisticsPost.StoreIDs;
                // Start moves back to the first of its month and end forward to 23:59:59 of its
                // day, so 15 March to 20 March becomes 1 March 00:00 to 20 March 23:59:59.
                DateTime startDateCurrentMonth = new DateTime(salesStatisticsPost.StartDate.Year, salesStatisticsPost.StartDate.Month, 1);
                DateTime endDateCurrentMonth = new DateTime(salesStatisticsPost.EndDate.Year, salesStatisticsPost.EndDate.Month, salesStatisticsPost.EndDate.Day, 23, 59, 59);
                var allStatistics = new List<RawStatistics>();

                // If the end falls on the first of the start's month or earlier, no rows are read
                // and an empty list still goes to the currency helper.
                if (startDateCurrentMonth.Date < endDateCurrentMonth.Date)
                {
                    // Reads per-day statistics rows that already hold a receipt count and a net
                    // amount per store, instead of summing individual sales lines.
                    allStatistics = entities.statistikForsaljning.Where(s => s.kassadatum >= startDateCurrentMonth && s.kassadatum <= endDateCurrentMonth && storeRights.Contains(s.butikregisterid))
                    .Select(s => new RawStatistics
                    {
                        StoreId = s.butikregisterid,
                        Name = s.butikregister.namn,
                        Reciepts = s.kvitton,
                        Turnover = s.netto,
                        RegionId = s.butikregister.regionid,
                        Date = s.kassadatum
                    }).ToList();
                }

                var withCurrencyValues = ExchangeRateHelper.CalculateExchangeRates(entities, allStatistics, salesStatisticsPost.CurrencyId);
                return Request.CreateResponse(HttpStatusCode.OK, withCurrencyValues);
            }
        }
    }
}
