/*
 * Converts monetary figures in sales, stock and adjustment records into a requested currency,
 * using exchange rates stored with a start and end date. The two loaders open their own context
 * and copy rate rows into ExchangeRate objects. Each CalculateExchangeRates overload uses the
 * caller's context to find a row's local currency through its region's country. If that currency
 * differs from the target, the overload multiplies the row's money fields by the rate in force on
 * the row's date. It sets ValidExchangeRate on each row, changes the rows in place and returns the
 * same list it was given.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using BRILEVIO.Entities;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers.HelpClasses
{
    public class ExchangeRateHelper
    {
        /// <summary>
        /// Returns the rates whose period contains the given date, with both ends inclusive. The
        /// query is enumerated inside the using block, so every row is copied into a plain
        /// ExchangeRate before the context is disposed.
        /// </summary>
        public static List<ExchangeRate> ValidExchangeRates(DateTime date)
        {
            using (var hk = new FENNENOREntities())
            {
                var exchangeRates = hk.valutakurser.Where(r => r.datumfran <= date && r.datumtill >= date);
                var result = new List<ExchangeRate>();

                foreach (var exchangeRate in exchangeRates)
                {
                    result.Add(new ExchangeRate()
                    {
                        Id = exchangeRate.id,
                        Currency = new Currency()
                        {
                            Id = exchangeRate.valutorid,
                            Type = exchangeRate.valutor.typ
                        },
                        DateFrom = exchangeRate.datumfran,
                        DateTo = exchangeRate.datumtill,
                        Rate = exchangeRate.kurs
                    });
                }
                return result;
            }
        }

        /// <summary>
        /// Returns every rate whose period ends on or after the given date. This includes rates
        /// that start later, so one call covers any date from that point onward. The valutor
        /// navigation is included in the same query so that reading its typ needs no extra database
        /// round trip.
        /// </summary>
        public static List<ExchangeRate> HistoricExchangeRates(DateTime date)
        {
            using (var hk = new FENNENOREntities())
            {
                var exchangeRates = hk.valutakurser.Include(x => x.valutor).Where(r => r.datumtill >= date);
                var result = new List<ExchangeRate>();

                foreach (var exchangeRate in exchangeRates)
                {
                    result.Add(new ExchangeRate()
                    {
                        Id = exchangeRate.id,
                        Currency = new Currency()
                        {
                            Id = exchangeRate.valutorid,
                            Type = exchangeRate.valutor.typ
                        },
                        DateFrom = exchangeRate.datumfran,
                        DateTo = exchangeRate.datumtill,
                        Rate = exchangeRate.kurs
                    });
                }
                return result;
            }
        }

        /// <summary>
        /// Callers pass the earliest sale date to the loader. Any rate whose period covers a later
        /// sale date must also end on or after that earliest date, so a single loaded list serves
        /// every row.
        /// </summary>
        public static List<SalesStatistics> CalculateExchangeRates(FENNENOREntities hk, List<SalesStatistics> sales, int currencyId)
        {
            // An empty list is returned untouched. Min on an empty sequence of dates would throw,
            // so this guard is needed.
            if (sales.Any())
            {
                var exchangeRates = HistoricExchangeRates(sales.Min(x => x.Date));
                var regions = hk.region.Include(x => x.land1).Include(x => x.butikregister).ToList();

                foreach (var salesStatistics in sales)
                {
                    // The row's currency is the currency of the country linked to its region.
                    // First throws if the RegionId matches no loaded region.
                    var actualCurrency = regions.First(x => x.id == salesStatistics.RegionId).land1.valuta;

                    // Rows already in the target currency keep their values and still count as
                    // valid.
                    if (actualCurrency == currencyId)
                    {
                        salesStatistics.ValidExchangeRate = true;
                        continue;
                    }

                    // The check and the lookup use the same predicate, so the rate taken is the
                    // first match in list order. If periods overlap, which rate wins depends on
                    // that order.
                    if (exchangeRates.FirstOrDefault(x => x.DateFrom <= salesStatistics.Date && x.DateTo >= salesStatistics.Date && x.Currency.Id == actualCurrency) != null)
                    {
                        var rate = exchangeRates.First(x => x.DateFrom <= salesStatistics.Date && x.DateTo >= salesStatistics.Date && x.Currency.Id == actualCurrency).Rate;
                        // For example, with a Net of 200 and a rate of 0.5, Net becomes 100.
                        // InPrice and Profit are scaled by the same factor, so the three values
                        // stay consistent.
                        salesStatistics.Net = salesStatistics.Net * rate;
                        salesStatistics.InPrice = salesStatistics.InPrice * rate;
                        salesStatistics.Profit = salesStatistics.Profit * rate;
                        salesStatistics.ValidExchangeRate = true;
                    }
                    else
                    {
                        // The values are left in the local currency, and the flag tells callers
                        // that the converted values cannot be trusted.
                        salesStatistics.ValidExchangeRate = false;
                    }
                }
            }
            return sales;
        }

        /// <summary>
        /// This works like the region-based overload, but it finds the region as the one whose
        /// store list contains the row's StoreId.
        /// </summary>
        public static List<SalesStatisticsDepartment> CalculateExchangeRates(FENNENOREntities hk, List<SalesStatisticsDepartment> sales, int currencyId)
        {
            if(sales.Any())
            {
                var exchangeRates = HistoricExchangeRates(sales.Min(x => x.Date));
                var regions = hk.region.Include(x => x.butikregister).Include(x => x.land1).ToList();

                foreach (var departmentStatistics in sales)
                {
                    // This throws if no region lists the store. If several regions list it, the
                    // first one in loaded order decides the currency.
                    var actualCurrency = regions.First(x => x.butikregister.Any(y => y.id == departmentStatistics.StoreId)).land1.valuta;

                    if (actualCurrency == currencyId)
                    {
                        departmentStatistics.ValidExchangeRate = true;
                        continue;
                    }

                    if (exchangeRates.FirstOrDefault(x => x.DateFrom <= departmentStatistics.Date && x.DateTo >= departmentStatistics.Date && x.Currency.Id == actualCurrency) != null)
                    {
                        var rate = exchangeRates.First(x => x.DateFrom <= departmentStatistics.Date && x.DateTo >= departmentStatistics.Date && x.Currency.Id == actualCurrency).Rate;
                        departmentStatistics.Net = departmentStatistics.Net * rate;
                        departmentStatistics.InPrice = departmentStatistics.InPrice * rate;
                        departmentStatistics.Profit = departmentStatistics.Profit * rate;
                        departmentStatistics.ValidExchangeRate = true;
                    }
                    else
                    {
                        departmentStatistics.ValidExchangeRate = false;
                    }

                }

            }
            return sales;
        }

        /// <summary>
        /// This follows the same steps as the department overload for item rows, converting Net,
        /// InPrice and Profit.
        /// </summary>
        public static List<SalesStatisticsItem> CalculateExchangeRates(FENNENOREntities hk, List<SalesStatisticsItem> sales, int currencyId)
        {
            if (sales.Any())
            {
                var exchangeRates = HistoricExchangeRates(sales.Min(x => x.Date));
                var regions = hk.region.Include(x => x.land1).Include(x => x.butikregister).ToList();

                foreach (var itemStatistics in sales)
                {
                    var actualCurrency = regions.First(x => x.butikregister.Any(y => y.id == itemStatistics.StoreId)).land1.valuta;

                    if (actualCurrency == currencyId)
                    {
                        itemStatistics.ValidExchangeRate = true;
                        continue;
                    }

                    if (exchangeRates.FirstOrDefault(x => x.DateFrom <= itemStatistics.Date && x.DateTo >= itemStatistics.Date && x.Currency.Id == actualCurrency) != null)
                    {
                        var rate = exchangeRates.First(x => x.DateFrom <= itemStatistics.Date && x.DateTo >= itemStatistics.Date && x.Currency.Id == actualCurrency).Rate;
                        itemStatistics.Net = itemStatistics.Net * rate;
                        itemStatistics.InPrice = itemStatistics.InPrice * rate;
                        itemStatistics.Profit = itemStatistics.Profit * rate;
                        itemStatistics.ValidExchangeRate = true;
                    }
                    else
                    {
                        itemStatistics.ValidExchangeRate = false;
                    }

                }

            }
            return sales;
        }

        /// <summary>
        /// Shelf-warmer stock is valued as of now, so every row uses the rate in force at the
        /// current UTC time instead of a per-row date.
        /// </summary>
        public static List<ShelfWarmer> CalculateExchangeRates(FENNENOREntities hk, List<ShelfWarmer> shelfWarmers, int storeId, int currencyId)
        {
            // Unlike the sales overloads, this one also accepts a null list and returns it
            // unchanged.
            if (shelfWarmers != null && shelfWarmers.Any())
            {
                var currentDate = DateTime.UtcNow;
                var exchangeRates = HistoricExchangeRates(currentDate);
                // All rows share one store, so the currency is looked up once, before the loop,
                // through the store's region and country.
                var actualCurrency = hk.butikregister.Where(b => b.id == storeId).Select(b => b.region.land1.valuta).FirstOrDefault();

                foreach (var shelfWarmer in shelfWarmers)
                {
                    if (actualCurrency == currencyId)
                    {
                        shelfWarmer.ValidExchangeRate = true;
                    }
                    else if (exchangeRates.FirstOrDefault(x => x.DateFrom <= currentDate && x.DateTo >= currentDate && x.Currency.Id == actualCurrency) != null)
                    {
                        var rate = exchangeRates.First(x => x.DateFrom <= currentDate && x.DateTo >= currentDate && x.Currency.Id == actualCurrency).Rate;
                        // Only StockValue is converted. For example, a value of 1000 with a rate
                        // of 0.1 becomes 100.
                        shelfWarmer.StockValue = shelfWarmer.StockValue * rate;
                        shelfWarmer.ValidExchangeRate = true;
                    }
                    else
                    {
                        shelfWarmer.ValidExchangeRate = false;
                    }
                }
            }
            return shelfWarmers;
        }

        /// <summary>
        /// This converts raw statistics by region. It scales Turnover, Margin and AverageReciept,
        /// and it accepts a null list as the shelf-warmer overload does.
        /// </summary>
        public static List<RawStatistics> CalculateExchangeRates(FENNENOREntities hk, List<RawStatistics> statistics, int currencyId)
        {
            if (statistics != null && statistics.Any())
            {
                var exchangeRates = HistoricExchangeRates(statistics.Min(x => x.Date));
                var regions = hk.region.Include(x => x.land1).Include(x => x.butikregister).ToList();

                foreach (var statistikForsaljning in statistics)
                {
                    var actualCurrency = regions.First(x => statistikForsaljning.RegionId == x.id).land1.valuta;

                    if (actualCurrency == currencyId)
                    {
                        statistikForsaljning.ValidExchangeRate = true;
                        continue;
                    }
                    if (exchangeRates.FirstOrDefault(x => x.DateFrom <= statistikForsaljning.Date && x.DateTo >= statistikForsaljning.Date && x.Currency.Id == actualCurrency) != null)
                    {
                        var rate = exchangeRates.First(x => x.DateFrom <= statistikForsaljning.Date && x.DateTo >= statistikForsaljning.Date && x.Currency.Id == actualCurrency).Rate;
                        statistikForsaljning.Turnover = statistikForsaljning.Turnover * rate;
                        statistikForsaljning.Margin = statistikForsaljning.Margin * rate;
                        statistikForsaljning.AverageReciept = statistikForsaljning.AverageReciept * rate;
                        statistikForsaljning.ValidExchangeRate = true;
                    }
                    else
                    {
                        statistikForsaljning.ValidExchangeRate = false;
                    }
                }
            }
            return statistics;
        }

        /// <summary>
        /// Each adjustment holds per-month amounts for one year. Each month is converted separately
        /// with the rate in force on the first day of that month.
        /// </summary>
        public static List<AdjustNetSales> CalculateExchangeRates(FENNENOREntities hk, List<AdjustNetSales> adjustments, int currencyId)
        {
            if (adjustments != null && adjustments.Any())
            {
                var exchangeRates = HistoricExchangeRates(adjustments.Min(x => new DateTime(x.Year)));
                var regions = hk.region.Include(x => x.land1).Include(x => x.butikregister).ToList();
                // Stores are loaded in full so each adjustment can be mapped from StoreId to
                // regionid in memory. First throws for an unknown store or region.
                var stores = hk.butikregister.ToList();

                foreach (var adjustment in adjustments)
                {
                    var regionId = stores.First(x => x.id == adjustment.StoreId).regionid;
                    var actualCurrency = regions.First(x => regionId == x.id).land1.valuta;

                    if (actualCurrency == currencyId)
                    {
                        adjustment.ValidExchangeRate = true;
                        continue;
                    }

                    int i = 0;
                    // The converted values go into a fixed 12-slot copy. A list shorter than 12
                    // ends up padded with zeros, and a longer one makes CopyTo throw. A month
                    // without a rate keeps its copied, unconverted amount.
                    var updatedAdjustment = new decimal[12];
                    adjustment.Adjustments.CopyTo(updatedAdjustment);
                    foreach (var a in adjustment.Adjustments)
                    {
                        // Index i maps to month i + 1. For example, the element at index 2 is
                        // priced with the rate in force on the first of March of adjustment.Year.
                        var adjustmentDate = new DateTime(adjustment.Year, i + 1, 1);

                        if (exchangeRates.FirstOrDefault(x => x.DateFrom <= adjustmentDate && x.DateTo >= adjustmentDate && x.Currency.Id == actualCurrency) != null)
                        {
                            var rate = exchangeRates.First(x => x.DateFrom <= adjustmentDate && x.DateTo >= adjustmentDate && x.Currency.Id == actualCurrency).Rate;
                            updatedAdjustment[i] = a * rate;
                            // The flag stays true only while every month processed so far has a
                            // rate.
                            adjustment.ValidExchangeRate = i == 0 || adjustment.ValidExchangeRate;
                        }
                        else
                        {
                            // One month without a rate marks the whole adjustment invalid. The
                            // later months are still converted where rates exist.
                            adjustment.ValidExchangeRate = false;
                        }

                        i++;
                    }

                    // The original list is replaced with the 12-element converted array, so
                    // Adjustments always holds 12 entries afterwards.
                    adjustment.Adjustments = updatedAdjustment.ToList();
                }
            }
            return adjustments;
        }
    }
}
