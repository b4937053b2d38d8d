/*
 * Reads sales statistics at three levels of detail and returns each level as a list of model
 * objects: whole sales rows, department rows linked to them, and item rows linked to those. Every
 * method is a standalone query. It opens its own entity context, filters by an inclusive date
 * range plus optional id lists, projects the matching rows, and reads them fully before the
 * context is closed. No state is shared between calls, so they can be made in any order. Overloads
 * with one name differ only in which filters they add, and an empty filter list turns that filter
 * off.
 */
using BRILEVIO.Entities;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers.HelpClasses
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Holds only static query helpers with no fields. Each call creates and disposes its own
    /// context, so the returned lists are plain objects that stay usable after the call.
    /// </summary>
    public static class StatisticsQueries
    {
        /// <summary>
        /// Returns each statistikForsaljning row whose kassadatum lies between fromDate and toDate
        /// with both ends included, so a row dated exactly toDate is kept. If kassadatum carries a
        /// time of day, a toDate at midnight leaves out the rest of that day.
        /// </summary>
        public static List<SalesStatistics> GetStatistics(DateTime fromDate, DateTime toDate)
        {
            // The context lives only for this query. ToList runs it inside the using block;
            // returning the unexecuted query would make enumeration fail after the context is
            // disposed.
            using (FENNENOREntities context = new FENNENOREntities())
            {
                // Amount is antal minus aterkop, so antal 10 and aterkop 3 give an Amount of 7.
                return context.statistikForsaljning.Where(s => s.kassadatum >= fromDate
                && s.kassadatum <= toDate).Select(s => new SalesStatistics()
                {
                    Id = s.id,
                    Reciepts = s.kvitton,
                    Amount = s.antal - s.aterkop,
                    Net = s.netto,
                    InPrice = s.inpris,
                    Profit = s.vinst,
                    TG = s.tg,
                    Date = s.kassadatum,
                    StoreId = s.butikregisterid,
                    RegionId = s.regionid
                }).ToList();
            }
        }

        /// <summary>
        /// Uses the same projection as the overload above, narrowed to the stores in storeIds. An
        /// empty list switches the store test off and returns the same rows as the two-argument
        /// overload. With ids {4, 7}, only rows whose butikregisterid is 4 or 7 remain.
        /// </summary>
        public static List<SalesStatistics> GetStatistics(DateTime fromDate, DateTime toDate, List<int> storeIds)
        {
            using (FENNENOREntities context = new FENNENOREntities())
            {
                // storeIds is captured from the caller, and its Contains call is turned into an IN
                // test on butikregisterid in the SQL that Entity Framework generates.
                return context.statistikForsaljning.Where(s => s.kassadatum >= fromDate
                && s.kassadatum <= toDate && (storeIds.Count == 0 || storeIds.Contains(s.butikregisterid))).Select(s => new SalesStatistics()
                {
                    Id = s.id,
                    Reciepts = s.kvitton,
                    Amount = s.antal - s.aterkop,
                    Net = s.netto,
                    InPrice = s.inpris,
                    Profit = s.vinst,
                    TG = s.tg,
                    Date = s.kassadatum,
                    StoreId = s.butikregisterid,
                    RegionId = s.regionid
                }).ToList();
            }
        }

        /// <summary>
        /// Returns statistikForsaljningVarugrupper rows whose parent statistikForsaljning row falls
        /// in the date range. The date and the store id both come from that parent row, not from
        /// the department row itself.
        /// </summary>
        public static List<SalesStatisticsDepartment> GetStatisticsDepartments(DateTime fromDate, DateTime toDate)
        {
            using (FENNENOREntities context = new FENNENOREntities())
            {
                // Rows whose varugrupperbutik has no varugrupperregionid are dropped here, so the
                // ?? 0 fallback for ChainDepartmentId never applies in this overload.
                // ChainDepartmentName takes the Benamning of the first name row without any
                // ordering, so when several names exist, the database decides which one appears.
                return context.statistikForsaljningVarugrupper.Where(s => s.statistikForsaljning.kassadatum >= fromDate
                && s.statistikForsaljning.kassadatum <= toDate && s.varugrupperbutik.varugrupperregionid != null).Select(s => new SalesStatisticsDepartment()
                {
                    Id = s.id,
                    SalesStatisticsId = s.statistikForsaljningid,
                    StoreId = s.statistikForsaljning.butikregisterid,
                    ChainDepartmentId = s.varugrupperbutik.varugrupperregionid ?? 0,
                    ChainDepartmentName = s.varugrupperbutik.varugrupperregion.BenamningVarugrupperRegion.FirstOrDefault().Benamning,
                    Date = s.statistikForsaljning.kassadatum,
                    Reciepts = s.kvitton,
                    Amount = s.antal - s.aterkop,
                    Net = s.netto,
                    InPrice = s.inpris,
                    Profit = s.vinst,
                    TG = s.tg,
                }).ToList();
            }
        }

        /// <summary>
        /// Matches the overload above and adds an optional store filter on the parent row's
        /// butikregisterid. An empty storeIds keeps every store.
        /// </summary>
        public static List<SalesStatisticsDepartment> GetStatisticsDepartments(DateTime fromDate, DateTime toDate, List<int> storeIds)
        {
            using (FENNENOREntities context = new FENNENOREntities())
            {
                return context.statistikForsaljningVarugrupper.Where(s => s.statistikForsaljning.kassadatum >= fromDate
                && s.statistikForsaljning.kassadatum <= toDate && s.varugrupperbutik.varugrupperregionid != null
                && (storeIds.Count == 0 || storeIds.Contains(s.statistikForsaljning.butikregisterid))).Select(s => new SalesStatisticsDepartment()
                {
                    Id = s.id,
                    SalesStatisticsId = s.statistikForsaljningid,
                    StoreId = s.statistikForsaljning.butikregisterid,
                    ChainDepartmentId = s.varugrupperbutik.varugrupperregionid ?? 0,
                    ChainDepartmentName = s.varugrupperbutik.varugrupperregion.BenamningVarugrupperRegion.FirstOrDefault().Benamning,
                    Date = s.statistikForsaljning.kassadatum,
                    Reciepts = s.kvitton,
                    Amount = s.antal - s.aterkop,
                    Net = s.netto,
                    InPrice = s.inpris,
                    Profit = s.vinst,
                    TG = s.tg,
                }).ToList();
            }
        }

        /// <summary>
        /// Adds an optional filter on the chain department id. Unlike the two overloads above, the
        /// not-null test on varugrupperregionid sits inside the departmentIds branch. When
        /// departmentIds is empty, rows without a chain department are returned too, and they get
        /// ChainDepartmentId 0.
        /// </summary>
        public static List<SalesStatisticsDepartment> GetStatisticsDepartments(DateTime fromDate, DateTime toDate, List<int> storeIds, List<int> departmentIds)
        {
            using (FENNENOREntities context = new FENNENOREntities())
            {
                // With departmentIds {5}, a row whose varugrupperregionid is 5 passes. A row whose
                // varugrupperregionid is null fails the test and is left out.
                return context.statistikForsaljningVarugrupper.Where(s => s.statistikForsaljning.kassadatum >= fromDate
                && s.statistikForsaljning.kassadatum <= toDate && (!storeIds.Any() || storeIds.Contains(s.statistikForsaljning.butikregisterid))
                && (!departmentIds.Any() || (departmentIds.Contains(s.varugrupperbutik.varugrupperregionid.Value) && s.varugrupperbutik.varugrupperregionid != null))).Select(s => new SalesStatisticsDepartment()
                {
                    Id = s.id,
                    SalesStatisticsId = s.statistikForsaljningid,
                    StoreId = s.statistikForsaljning.butikregisterid,
                    ChainDepartmentId = s.varugrupperbutik.varugrupperregionid ?? 0,
                    ChainDepartmentName = s.varugrupperbutik.varugrupperregion.BenamningVarugrupperRegion.FirstOrDefault().Benamning,
                    Date = s.statistikForsaljning.kassadatum,
                    Reciepts = s.kvitton,
                    Amount = s.antal - s.aterkop,
                    Net = s.netto,
                    InPrice = s.inpris,
                    Profit = s.vinst,
                    TG = s.tg,
                }).ToList();
            }
        }

        /// <summary>
        /// Returns item rows for the date range. The date test goes through
        /// statistikForsaljningVarugrupper to its statistikForsaljning.kassadatum, while the Date
        /// field in each result is the item row's own kassadatum.
        /// </summary>
        public static List<SalesStatisticsItem> GetStatisticsItems(DateTime fromDate, DateTime toDate)
        {
            using (FENNENOREntities context = new FENNENOREntities())
            {
                // Items whose department row has no chain department are dropped, so DepartmentId
                // here is always the real varugrupperregionid. AmountSold is antal minus aterkop,
                // so antal 5 and aterkop 2 give 3.
                return context.statistikForsaljningArtiklar.Where(s => s.statistikForsaljningVarugrupper.statistikForsaljning.kassadatum >= fromDate
                && s.statistikForsaljningVarugrupper.statistikForsaljning.kassadatum <= toDate && s.statistikForsaljningVarugrupper.varugrupperbutik.varugrupperregionid != null).Select(s => new SalesStatisticsItem
                {
                    Id = s.id,
                    SalesStatisticsDepartmentId = s.statistikForsaljningVarugrupperid,
                    StoreId = s.butikregisterid,
                    DepartmentId = s.statistikForsaljningVarugrupper.varugrupperbutik.varugrupperregionid != null
                    ? s.statistikForsaljningVarugrupper.varugrupperbutik.varugrupperregionid.Value : 0,
                    StoreItemId = s.artiklarbutikid,
                    ItemNumber = s.artikelnummer,
                    CatalogueNumber = s.katalognummer,
                    ItemName = s.varubeskrivning,
                    Date = s.kassadatum,
                    Reciepts = s.kvitton,
                    AmountSold = (s.antal - s.aterkop),
                    Net = s.netto,
                    InPrice = s.inpris,
                    Profit = s.vinst,
                    TG = s.tg,
                    StoreSupplierId = s.leverantorerbutikid,
                    SupplierName = s.leverantorsnamn
                }).ToList();
            }
        }


        /// <summary>
        /// This store-filtered variant tests the date range against the item row's own kassadatum,
        /// not against the parent sales row's date as the two-argument overload does. It tests the
        /// store against the item row's butikregisterid.
        /// </summary>
        public static List<SalesStatisticsItem> GetStatisticsItems(DateTime fromDate, DateTime toDate, 
            List<int> storeIds)
        {
            using (FENNENOREntities context = new FENNENOREntities())
            {
                return context.statistikForsaljningArtiklar.Where(s => s.kassadatum >= fromDate
                && s.kassadatum <= toDate && s.statistikForsaljningVarugrupper.varugrupperbutik.varugrupperregionid != null
                && (storeIds.Count == 0 || storeIds.Contains(s.butikregisterid))).Select(s => new SalesStatisticsItem
                {
                    Id = s.id,
                    SalesStatisticsDepartmentId = s.statistikForsaljningVarugrupperid,
                    StoreId = s.butikregisterid,
                    DepartmentId = s.statistikForsaljningVarugrupper.varugrupperbutik.varugrupperregionid != null
                    ? s.statistikForsaljningVarugrupper.varugrupperbutik.varugrupperregionid.Value : 0,
                    StoreItemId = s.artiklarbutikid,
                    ItemNumber = s.artikelnummer,
                    CatalogueNumber = s.katalognummer,
                    ItemName = s.varubeskrivning,
                    Date = s.kassadatum,
                    Reciepts = s.kvitton,
                    AmountSold = (s.antal - s.aterkop),
                    Net = s.netto,
                    InPrice = s.inpris,
                    Profit = s.vinst,
                    TG = s.tg,
                    StoreSupplierId = s.leverantorerbutikid,
                    SupplierName = s.leverantorsnamn
                }).ToList();
            }
        }

        /// <summary>
        /// Applies the full filter set of stores, chain departments, items and chain suppliers, and
        /// skips each filter when its list is empty. The department filter and the DepartmentId
        /// value read varugrupperregionid through statistikForsaljningVarugrupper. The not-null
        /// test at the end reads it through artiklarbutik instead, so DepartmentId can still come
        /// out as 0 when the two paths differ.
        /// </summary>
        public static List<SalesStatisticsItem> GetStatisticsItems(DateTime fromDate, DateTime toDate,
            List<int> storeIds, List<int> departmentIds, List<string> itemIds, List<int> chainSupplierIds)
        {
            using (FENNENOREntities context = new FENNENOREntities())
            {
                // itemIds are compared with artiklarbutik.artikelnr, not with the artikelnummer
                // copied into ItemNumber. A supplier with no leverantorerregionid becomes -1, so
                // with chainSupplierIds {2} such rows match nothing and are dropped, while an
                // empty list keeps them.
                return context.statistikForsaljningArtiklar.Where(s => s.kassadatum >= fromDate
                && s.kassadatum <= toDate 
                && (storeIds.Count == 0 || storeIds.Contains(s.butikregisterid))
                && (departmentIds.Count == 0 || departmentIds.Contains(s.statistikForsaljningVarugrupper.varugrupperbutik.varugrupperregionid.Value))
                && (itemIds.Count == 0 || itemIds.Contains(s.artiklarbutik.artikelnr))
                && (chainSupplierIds.Count == 0 || chainSupplierIds.Contains(s.leverantorerbutik.leverantorerregionid ?? -1))
                && s.artiklarbutik.varugrupperbutik.varugrupperregionid != null).Select(s => new SalesStatisticsItem
                {
                    Id = s.id,
                    SalesStatisticsDepartmentId = s.statistikForsaljningVarugrupperid,
                    StoreId = s.butikregisterid,
                    DepartmentId = s.statistikForsaljningVarugrupper.varugrupperbutik.varugrupperregionid != null
                    ? s.statistikForsaljningVarugrupper.varugrupperbutik.varugrupperregionid.Value : 0,
                    StoreItemId = s.artiklarbutikid,
                    ItemNumber = s.artikelnummer,
                    CatalogueNumber = s.katalognummer,
                    ItemName = s.varubeskrivning,
                    Date = s.kassadatum,
                    Reciepts = s.kvitton,
                    AmountSold = (s.antal - s.aterkop),
                    Net = s.netto,
                    InPrice = s.inpris,
                    Profit = s.vinst,
                    TG = s.tg,
                    StoreSupplierId = s.leverantorerbutikid,
                    SupplierName = s.leverantorsnamn
                }).ToList();
            }
        }

        /// <summary>
        /// Uses the same filters as the full GetStatisticsItems overload and adds columns read from
        /// related tables. Id is not assigned, so every result keeps the default Id of
        /// SalesStatisticsItem.
        /// </summary>
        public static List<SalesStatisticsItem> GetStatisticsItemsForExport(DateTime fromDate, DateTime toDate,
            List<int> storeIds, List<int> departmentIds, List<string> itemIds, List<int> chainSupplierIds)
        {
            // The lookups through artiklarbutik and varugrupperbutik below need this context to be
            // open, and ToList reads all of them before it closes.
            using (FENNENOREntities context = new FENNENOREntities())
            {
                // SellPrice is the utpris of the first price list row found, without any ordering,
                // or 0 when the store item has no price list row. DateFirstDelivered is the
                // earliest artiklarbutikinleverans datum. The cast to DateTime? lets a store item
                // with no deliveries give null instead of failing when the results are read.
                // DepartmentName falls back to an empty name when no Benamning row exists.
                return context.statistikForsaljningArtiklar.Where(s => s.kassadatum >= fromDate
                && s.kassadatum <= toDate 
                && (storeIds.Count == 0 || storeIds.Contains(s.butikregisterid))
                && (departmentIds.Count == 0 || departmentIds.Contains(s.statistikForsaljningVarugrupper.varugrupperbutik.varugrupperregionid.Value))
                && (itemIds.Count == 0 || itemIds.Contains(s.artiklarbutik.artikelnr))
                && (chainSupplierIds.Count == 0 || chainSupplierIds.Contains(s.leverantorerbutik.leverantorerregionid ?? -1))
                && s.artiklarbutik.varugrupperbutik.varugrupperregionid != null).Select(s => new SalesStatisticsItem
                {
                    SalesStatisticsDepartmentId = s.statistikForsaljningVarugrupperid,
                    StoreId = s.butikregisterid,
                    DepartmentId = s.statistikForsaljningVarugrupper.varugrupperbutik.varugrupperregionid != null
                    ? s.statistikForsaljningVarugrupper.varugrupperbutik.varugrupperregionid.Value : 0,
                    StoreItemId = s.artiklarbutikid,
                    ItemNumber = s.artikelnummer,
                    CatalogueNumber = s.katalognummer,
                    ItemName = s.varubeskrivning,
                    Date = s.kassadatum,
                    Reciepts = s.kvitton,
                    AmountSold = (s.antal - s.aterkop),
                    Net = s.netto,
                    InPrice = s.inpris,
                    Profit = s.vinst,
                    TG = s.tg,
                    StoreSupplierId = s.leverantorerbutikid,
                    SupplierName = s.leverantorsnamn,
                    SellPrice = s.artiklarbutik.prislistaartiklarbutik.FirstOrDefault() != null 
                                    ? s.artiklarbutik.prislistaartiklarbutik.FirstOrDefault().utpris 
                                    : 0m,
                    QuantityDelivered = s.inleverans,
                    DateFirstDelivered = (DateTime?)s.artiklarbutik.artiklarbutikinleverans.Min(x => x.datum),
                    DepartmentName = s.statistikForsaljningVarugrupper.varugrupperbutik.varugrupperregion.BenamningVarugrupperRegion.FirstOrDefault() != null
                    ? s.statistikForsaljningVarugrupper.varugrupperbutik.varugrupperregion.BenamningVarugrupperRegion.FirstOrDefault().Benamning
                    : ""
                }).ToList();
            }
        }
    }
}
