/*
 * Turns sales statistic records into per-department grid rows, item export lists and item counts,
 * and looks up store names. One department overload groups records the caller already holds and
 * takes department names from the database. The other methods parse the filter's dates and replace
 * its null id lists with empty ones, so they change the caller's filter object. They then query
 * StatisticsQueries and, where needed, convert amounts with ExchangeRateHelper. Each method opens
 * its own entity context and disposes it before returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using BRILEVIO.Entities;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers.HelpClasses
{
    public class ChainSalesStatisticsHelper
    {
        /// <summary>
        /// Groups the given records by DepartmentId into one row per department, summing amounts,
        /// net and profit across the group.
        /// </summary>
        public static List<SalesStatisticsRow> GetGridDepartmentData(List<SalesStatisticsItem> filter)
        {
            var results = new List<SalesStatisticsRow>();

            var chainDepartmentRows = filter.GroupBy(x => x.DepartmentId);

            using (var k = new FENNENOREntities())
            {
                // Loads every regional department with its first name entry in one query, so the
                // loop below looks names up in memory instead of querying once per department.
                var listOfDepartments = k.varugrupperregion.Select(i => new {id = i.id, Benamning = i.BenamningVarugrupperRegion.FirstOrDefault().Benamning}).ToList();

                foreach (var department in chainDepartmentRows)
                {
                    // StoreId and SalesDate come from the group's first record only. First throws
                    // if a department id has no match in the list loaded above.
                    results.Add(new SalesStatisticsRow()
                                    {
                                        ID = department.Key,
                                        StoreId = department.First().StoreId,
                                        Name = listOfDepartments.First(x => x.id == department.First().DepartmentId).Benamning,
                                        Sales = department.Sum(x => x.AmountSold),
                                        TG = department.Sum(y => y.Net) == 0 ? 100 : ((department.Sum(y => y.Net) - department.Sum(y => (y.Net - y.Profit))) / department.Sum(y => y.Net)) * 100,
                                        Revenue = department.Sum(x => (decimal)x.Net),
                                        Profit = department.Sum(x => (decimal)x.Profit),
                                        SalesDate = department.First().Date
                                    });
                }

            }

            return results;
        }

        /// <summary>
        /// Builds rows from the exchange-rate-converted query results. Unlike the other overload,
        /// it does no grouping here, so there is one row per returned record.
        /// </summary>
        public static List<SalesStatisticsRow> GetGridDepartmentData(StatisticsFilter filter)
        {
            var startDate = DateTime.Parse(filter.StartDate);
            // The parsed end date falls at midnight, so it is moved to 23:59:59 of the same day
            // and the whole last day is included.
            var endDate = DateTime.Parse(filter.EndDate).AddHours(23).AddMinutes(59).AddSeconds(59);

            // Null id lists become empty lists here, and this writes back into the caller's
            // filter.
            filter.StoreIds = filter.StoreIds ?? new List<int>();
            filter.DepartmentIds = filter.DepartmentIds ?? new List<int>();

            using (var hk = new FENNENOREntities())
            {
                // The query does not take the context; the context opened above is used only for
                // the exchange-rate conversion.
                var printerList = StatisticsQueries.GetStatisticsDepartments(startDate, endDate, filter.StoreIds, filter.DepartmentIds);
                
                // --- Get Exchange rate
                var returnList = ExchangeRateHelper.CalculateExchangeRates(hk, printerList, filter.CurrencyId);

                var resultList = new List<SalesStatisticsRow>();

                foreach (var department in returnList)
                {
                    // TG reduces to Profit / Net * 100: net 200 and profit 50 give (200 - 150) /
                    // 200 * 100 = 25. Zero net is reported as 100 instead of dividing by zero.
                    resultList.Add(new SalesStatisticsRow()
                    {
                        ID = department.ChainDepartmentId,
                        StoreId = department.StoreId,
                        Name = department.ChainDepartmentName,
                        Sales = department.Amount,
                        TG = department.Net == 0 ? 100 : ((department.Net - (department.Net - department.Profit)) / department.Net) * 100,
                        Revenue = department.Net,
                        Profit = department.Profit,
                        SalesDate = department.Date
                    });
                }


                return resultList;
            }
        }

        public static List<SalesStatisticsItem> GetGridItemDataForExport(StatisticsFilter filter)
        {
            var startDate = DateTime.Parse(filter.StartDate);
            var endDate = DateTime.Parse(filter.EndDate).AddHours(23).AddMinutes(59).AddSeconds(59);

            filter.StoreIds = filter.StoreIds ?? new List<int>();
            filter.DepartmentIds = filter.DepartmentIds ?? new List<int>();
            filter.ChainSupplierIds = filter.ChainSupplierIds ?? new List<int>();
            filter.ItemIds = filter.ItemIds ?? new List<string>();

            using (var hk = new FENNENOREntities())
            {
                var printerList = StatisticsQueries.GetStatisticsItemsForExport(startDate, endDate, filter.StoreIds, filter.DepartmentIds, filter.ItemIds, filter.ChainSupplierIds);
                
                // --- Get Exchange rate
                var returnList = ExchangeRateHelper.CalculateExchangeRates(hk, printerList, filter.CurrencyId);

                return returnList;
            }
        }


        /// <summary>
        /// Counts distinct item and department combinations rather than raw records, so two records
        /// with the same number, name and department count once.
        /// </summary>
        public static int GetGridItemDataCount(StatisticsFilter filter)
        {
            var startDate = DateTime.Parse(filter.StartDate);
            var endDate = DateTime.Parse(filter.EndDate).AddHours(23).AddMinutes(59).AddSeconds(59);

            filter.StoreIds = filter.StoreIds ?? new List<int>();
            filter.DepartmentIds = filter.DepartmentIds ?? new List<int>();
            filter.ChainSupplierIds = filter.ChainSupplierIds ?? new List<int>();
            filter.ItemIds = filter.ItemIds ?? new List<string>();

            using (var hk = new FENNENOREntities())
            {
                var printerList = StatisticsQueries.GetStatisticsItems(startDate, endDate, filter.StoreIds, filter.DepartmentIds, filter.ItemIds, filter.ChainSupplierIds);
                var groupedPrinterList = printerList.GroupBy(x => new { x.ItemNumber, x.ItemName, x.DepartmentId }).ToList();

                return groupedPrinterList.Count;
            }
        }


        public static string GetStoreName(int storeId)
        {
            // Uses its own context per call.
            using (var hk = new FENNENOREntities())
            {
                // Selects only the name column, and FirstOrDefault gives null when no store has
                // this id.
                var store = hk.butikregister.Where(br => br.id == storeId).Select(br => br.namn).FirstOrDefault();

                return store ?? "N/A";
            }
        }

        public static string GetStoreNameShort(int storeId)
        {
            using (var hk = new FENNENOREntities())
            {
                // Same lookup as GetStoreName but reads the short name, with the same "N/A"
                // fallback.
                var store = hk.butikregister.Where(br => br.id == storeId).Select(br => br.kortnamn).FirstOrDefault();

                return store ?? "N/A";
            }
        }


    }
}
