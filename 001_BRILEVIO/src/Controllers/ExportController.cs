/*
 * Builds .xls sales-statistics workbooks with NPOI from a StatisticsFilter, stores each workbook's
 * bytes as a new exportfiler row through FENNENOREntities, and returns that row's id. Both actions
 * follow the same path. They set the thread culture, then create the sales-per-day sheet first
 * with only its header. Next they load item rows with
 * ChainSalesStatisticsHelper.GetGridItemDataForExport and department rows with
 * GetGridDepartmentData, built from that item query when items or chain suppliers are selected and
 * from the filter otherwise. They then write the department and item sheets and finally fill the
 * per-day sheet over the inclusive date range. ExportStatisticsSelectedRows totals the whole
 * selection, while ExportStatisticsPerStore keeps each store's figures apart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Web.Http;
using BRILEVIO.Controllers.HelpClasses;
using BRILEVIO.Entities;
using BRILEVIO.Models;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace BRILEVIO.Controllers
{
    /// <summary>
    /// Web API controller whose two actions share one shape: build an HSSFWorkbook in memory,
    /// serialize it to bytes, insert it as a new exportfiler entity and answer with that entity's
    /// id. The workbook itself is never sent in the response.
    /// </summary>
    public class ExportController : ApiController
    {
        /// <summary>
        /// Exports the whole selection as three sheets in tab order: sales per day, sales per
        /// department and sales per item. Figures are aggregated across all stores in the filter.
        /// Returns 200 with the new export id, or status 500 with body true when either grouping
        /// holds 65536 or more groups.
        /// </summary>
        [Authorize]
        public HttpResponseMessage ExportStatisticsSelectedRows(StatisticsFilter filter)
        {
            // The culture is set before any other work. That way DateTime.Parse of StartDate and
            // EndDate, the DateTime.Now text in the file description and culture-aware lookups all
            // follow the caller's culture. An unknown or null CultureName makes the CultureInfo
            // constructor throw before anything is built.
            var culture = new System.Globalization.CultureInfo(filter.CultureName);
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            // HSSFWorkbook writes the binary .xls format, which holds at most 65536 rows per
            // sheet. The group-count checks below measure against that limit.
            var workbook = new HSSFWorkbook();
            // A single right-aligned style is created once per workbook and assigned to each
            // numeric column cell after that cell is created.
            var cellStyle = workbook.CreateCellStyle();
            cellStyle.Alignment = HorizontalAlignment.Right;

            #region SheetSalesPerDay
            // Created first so that it becomes the first tab, but only its header is written now.
            // Its data rows are added at the end, once the item and department data exist.
            ISheet sheetSalesPerDay = workbook.CreateSheet(ViewRes.ExportStrings.SheetLabelSalesPerDay);

            // Next free row in the per-day sheet; row 0 holds the header.
            int dateRowIndex = 1;

            //Header row
            var dateRow = sheetSalesPerDay.CreateRow(0);
            dateRow.CreateCell(0).SetCellValue(ViewRes.ExportStrings.ColumnDate);
            dateRow.CreateCell(1).SetCellValue(ViewRes.ExportStrings.ColumnNet);

            #endregion

            // Item-level rows for the filter. This one result feeds the item sheet and the 65536
            // check. When items or chain suppliers are selected, it also feeds the department data
            // and the per-day sums.
            var query = ChainSalesStatisticsHelper.GetGridItemDataForExport(filter);
            // One group per distinct item number, item name and department id. The same item
            // number under two departments therefore gives two rows in the item sheet.
            var dataGroupedByItems = query.GroupBy(x => new { x.ItemNumber, x.ItemName, x.DepartmentId }).ToList();
            // Each group becomes one row below the header, so 65535 groups plus the header fill a
            // 65536-row sheet exactly. A count of 65536 would need a row index the format cannot
            // hold.
            if (dataGroupedByItems != null && dataGroupedByItems.Count >= 65536)
            {
                // The request ends here with no workbook stored: the client gets status 500 and
                // the body true.
                return Request.CreateResponse(HttpStatusCode.InternalServerError, true);
            }

            // Department-level rows. They feed the department sheet and, when no items or chain
            // suppliers are selected, the per-day sums.
            List<SalesStatisticsRow> row;
            // With items or chain suppliers picked, department figures are derived from the
            // already filtered item query, so they cover only that selection. The same condition
            // chooses the per-day source further down, so the two checks must stay in step.
            if ((filter.ItemIds != null && filter.ItemIds.Any()) || (filter.ChainSupplierIds != null && filter.ChainSupplierIds.Any()))
            {
                row = ChainSalesStatisticsHelper.GetGridDepartmentData(query);
            }
            else
            {
                // Without an item or chain-supplier selection, the helper builds the department
                // rows straight from the filter.
                row = ChainSalesStatisticsHelper.GetGridDepartmentData(filter);
            }
            // Departments are merged by Name alone across all stores, so two departments sharing a
            // name become one row. The per-store export groups by StoreId and ID instead.
            var dataGroupedByDepartments = row.GroupBy(x => new { x = x.Name }).ToList();
            // Same row-limit check as for items, here measured against the department sheet;
            // reaching it also ends the request with 500 and nothing stored.
            if (dataGroupedByDepartments != null && dataGroupedByDepartments.Count >= 65536)
            {
                return Request.CreateResponse(HttpStatusCode.InternalServerError, true);
            }


            #region SheetSalesDepartment

            // Second tab, filled right away from dataGroupedByDepartments.
            ISheet sheetSalesDepartment = workbook.CreateSheet(ViewRes.ExportStrings.SheetLabelSalesDepartment);

            // Next free row in the department sheet, below the header in row 0.
            int departmentRowIndex = 1;

            //Header row
            var departmentRow = sheetSalesDepartment.CreateRow(0);
            departmentRow.CreateCell(0).SetCellValue(ViewRes.ExportStrings.ColumnName);
            departmentRow.CreateCell(1).SetCellValue(ViewRes.ExportStrings.ColumnQuantity);
            departmentRow.CreateCell(2).SetCellValue(ViewRes.ExportStrings.ColumnContributionMarginRatio);
            departmentRow.CreateCell(3).SetCellValue(ViewRes.ExportStrings.ColumnNet);
            departmentRow.CreateCell(4).SetCellValue(ViewRes.ExportStrings.ColumnContributionMargin);

            //Data
            for (int i = 0; i < dataGroupedByDepartments.Count(); i++)
            {
                IRow currentRow = sheetSalesDepartment.CreateRow(departmentRowIndex);
                // First() is safe on every group, because GroupBy never yields an empty group.
                currentRow.CreateCell(0).SetCellValue(dataGroupedByDepartments[i].First().Name);
                // Quantity is Sales summed over the group and formatted with #,0.#, so a total of
                // 3 prints with no decimals and 2.5 prints with one. The value handed to
                // SetCellValue is the formatted string.
                currentRow.CreateCell(1, CellType.Numeric).SetCellValue(dataGroupedByDepartments[i].Sum(x => x.Sales).ToString("#,0.#", FormatHelper.GetNumberFormat(" ", ",")));
                currentRow.GetCell(1).CellStyle = cellStyle;
                // Margin ratio in percent. Sum(Revenue) minus Sum(Revenue - Profit) equals
                // Sum(Profit), so Revenue 200 with Profit 50 gives (200 - 150) / 200 * 100 = 25.0.
                // A group whose revenue sums to 0 shows 100 instead of dividing by zero.
                currentRow.CreateCell(2, CellType.Numeric).SetCellValue(
                    (dataGroupedByDepartments[i].Sum(x => x.Revenue) == 0 ? 100
                        : (dataGroupedByDepartments[i].Sum(x => x.Revenue) - dataGroupedByDepartments[i].Sum(x => x.Revenue - x.Profit))
                          / dataGroupedByDepartments[i].Sum(x => x.Revenue) * 100).ToString("#,0.0", FormatHelper.GetNumberFormat(" ", ",")));
                currentRow.GetCell(2).CellStyle = cellStyle;
                // The Net column for departments is the summed Revenue, formatted with two
                // decimals.
                currentRow.CreateCell(3, CellType.Numeric).SetCellValue((dataGroupedByDepartments[i].Sum(x => x.Revenue)).ToString("#,0.00", FormatHelper.GetNumberFormat(" ", ",")));
                currentRow.GetCell(3).CellStyle = cellStyle;
                // Contribution margin is the summed Profit, formatted with two decimals like the
                // net value.
                currentRow.CreateCell(4, CellType.Numeric).SetCellValue((dataGroupedByDepartments[i].Sum(x => x.Profit)).ToString("#,0.00", FormatHelper.GetNumberFormat(" ", ",")));
                currentRow.GetCell(4).CellStyle = cellStyle;
                // Advancing here after each group keeps department rows contiguous under the
                // header.
                departmentRowIndex++;
            }
            #endregion

            #region SheetSalesItems

            // Third tab, with one row per item group from dataGroupedByItems.
            ISheet sheetSalesItems = workbook.CreateSheet(ViewRes.ExportStrings.SheetLabelSalesItem);

            // Next free row in the item sheet, below the header.
            int itemRowIndex = 1;

            //Header row
            var itemRow = sheetSalesItems.CreateRow(0);
            itemRow.CreateCell(0).SetCellValue(ViewRes.ExportStrings.ColumnItemNumber);
            itemRow.CreateCell(1).SetCellValue(ViewRes.ExportStrings.ColumnName);
            itemRow.CreateCell(2).SetCellValue(ViewRes.ExportStrings.ColumnQuantity);
            itemRow.CreateCell(3).SetCellValue(ViewRes.ExportStrings.ColumnContributionMarginRatio);
            itemRow.CreateCell(4).SetCellValue(ViewRes.ExportStrings.ColumnNet);
            itemRow.CreateCell(5).SetCellValue(ViewRes.ExportStrings.ColumnContributionMargin);
            itemRow.CreateCell(6).SetCellValue(ViewRes.ExportStrings.ColumnDepartment);
            itemRow.CreateCell(7).SetCellValue(ViewRes.ExportStrings.ColumnSupplier);
            itemRow.CreateCell(8).SetCellValue(ViewRes.ExportStrings.ColumnBuyPrice);
            itemRow.CreateCell(9).SetCellValue(ViewRes.ExportStrings.ColumnSellPrice);
            itemRow.CreateCell(10).SetCellValue(ViewRes.ExportStrings.ColumnQuantityDelivered);
            itemRow.CreateCell(11).SetCellValue(ViewRes.ExportStrings.ColumnDateFirstDelivered);

            //Data
            if (dataGroupedByItems.Any())
            {
                // One row per item group. The group count was already held under 65536 above, so
                // the row index stays within the sheet.
                for (int i = 0; i < dataGroupedByItems.Count(); i++)
                {
                    IRow currentRow = sheetSalesItems.CreateRow(itemRowIndex);
                    // Item number and name are trimmed. Both must be non-null, because Trim on
                    // null throws and aborts the whole export.
                    currentRow.CreateCell(0).SetCellValue(dataGroupedByItems[i].First().ItemNumber.Trim());
                    currentRow.CreateCell(1).SetCellValue(dataGroupedByItems[i].First().ItemName.Trim());
                    // Quantity sold is AmountSold summed across the group's rows, with at most one
                    // decimal.
                    currentRow.CreateCell(2, CellType.Numeric).SetCellValue(dataGroupedByItems[i].Sum(x => x.AmountSold).ToString("#,0.#", FormatHelper.GetNumberFormat(" ", ",")));
                    currentRow.GetCell(2).CellStyle = cellStyle;
                    // Same ratio as for departments, but based on Net: Net 80 with Profit 20 gives
                    // (80 - 60) / 80 * 100 = 25.0. A zero Net total shows 100.
                    currentRow.CreateCell(3, CellType.Numeric).SetCellValue(
                        (dataGroupedByItems[i].Sum(x => x.Net) == 0 ? 100
                            : (dataGroupedByItems[i].Sum(x => x.Net) - dataGroupedByItems[i].Sum(x => x.Net - x.Profit))
                              / dataGroupedByItems[i].Sum(x => x.Net) * 100).ToString("#,0.0", FormatHelper.GetNumberFormat(" ", ",")));
                    currentRow.GetCell(3).CellStyle = cellStyle;
                    currentRow.CreateCell(4, CellType.Numeric).SetCellValue((dataGroupedByItems[i].Sum(x => x.Net)).ToString("#,0.00", FormatHelper.GetNumberFormat(" ", ",")));
                    currentRow.GetCell(4).CellStyle = cellStyle;
                    currentRow.CreateCell(5, CellType.Numeric).SetCellValue((dataGroupedByItems[i].Sum(x => x.Profit)).ToString("#,0.00", FormatHelper.GetNumberFormat(" ", ",")));
                    currentRow.GetCell(5).CellStyle = cellStyle;
                    // Department, supplier and both prices come from the group's first row. If the
                    // rows in a group differ in these fields, only the first row's values appear.
                    currentRow.CreateCell(6).SetCellValue(dataGroupedByItems[i].First().DepartmentName);
                    currentRow.CreateCell(7).SetCellValue(dataGroupedByItems[i].First().SupplierName);
                    currentRow.CreateCell(8, CellType.Numeric).SetCellValue(dataGroupedByItems[i].First().InPrice.ToString("#,0.00", FormatHelper.GetNumberFormat(" ", ",")));
                    currentRow.GetCell(8).CellStyle = cellStyle;
                    currentRow.CreateCell(9, CellType.Numeric).SetCellValue(dataGroupedByItems[i].First().SellPrice.ToString("#,0.00", FormatHelper.GetNumberFormat(" ", ",")));
                    currentRow.GetCell(9).CellStyle = cellStyle;
                    // Delivered quantity is summed across the group, with at most one decimal.
                    currentRow.CreateCell(10, CellType.Numeric).SetCellValue(dataGroupedByItems[i].Sum(x => x.QuantityDelivered).ToString("#,0.#", FormatHelper.GetNumberFormat(" ", ",")));
                    currentRow.GetCell(10).CellStyle = cellStyle;
                    // Min over a nullable date skips nulls and returns null only when no row has a
                    // date. In that case the cell gets an empty string; otherwise it gets the
                    // earliest date as yyyy-MM-dd.
                    string dateFirstDelivered = dataGroupedByItems[i].Min(x => x.DateFirstDelivered) != null
                        ? dataGroupedByItems[i].Min(x => x.DateFirstDelivered).Value.ToString("yyyy-MM-dd") : "";
                    currentRow.CreateCell(11).SetCellValue(dateFirstDelivered);
                    itemRowIndex++;
                }
            }
            #endregion


            //Sheet with sales per date
            DateTime startDate = DateTime.Parse(filter.StartDate);
            // Both bounds are parsed with the thread culture set at the top. A string that does
            // not parse throws here, after the other sheets are built, and nothing is stored.
            DateTime endDate = DateTime.Parse(filter.EndDate);


            // This is the same condition that chose the department rows. With items or chain
            // suppliers selected, day totals come from the item query's Net; otherwise they come
            // from the department rows' Revenue.
            if ((filter.ItemIds != null && filter.ItemIds.Any()) || (filter.ChainSupplierIds != null && filter.ChainSupplierIds.Any()))
            {
                // The range is inclusive: a start and end three days apart give four data rows,
                // and an end before the start leaves only the header. The loop compares full
                // DateTime values, so any time part in the parsed strings takes part in the check.
                while (startDate <= endDate)
                {
                    var currentRow = sheetSalesPerDay.CreateRow(dateRowIndex);

                    currentRow.CreateCell(0).SetCellValue(startDate.ToString("yyyy-MM-dd"));
                    // Sums Net over every item row whose Date falls on this calendar day. A day
                    // without rows still gets a row, with a zero total in two decimals.
                    currentRow.CreateCell(1).SetCellValue(query.Where(w => w.Date.Date == startDate.Date).Sum(x => x.Net).ToString("#,0.00", FormatHelper.GetNumberFormat(" ", ",")));

                    dateRowIndex++;
                    // AddDays returns a new value one day later with the same time of day, and
                    // that value replaces the loop variable.
                    startDate = startDate.AddDays(1);
                }
            }
            else
            {
                while (startDate <= endDate)
                {
                    var currentRow = sheetSalesPerDay.CreateRow(dateRowIndex);

                    currentRow.CreateCell(0).SetCellValue(startDate.ToString("yyyy-MM-dd"));
                    // Sums the department rows' Revenue over every row whose SalesDate falls on
                    // this calendar day.
                    currentRow.CreateCell(1).SetCellValue(row.Where(w => w.SalesDate.Date == startDate.Date).Sum(x => x.Revenue).ToString("#,0.00", FormatHelper.GetNumberFormat(" ", ",")));

                    dateRowIndex++;
                    startDate = startDate.AddDays(1);
                }
            }

            // ExportFile only carries the description and bytes until they are copied into the
            // entity below.
            var file = new ExportFile();
            // The description is the localized report label followed by the current local time,
            // rendered by the thread culture set at the top.
            var desc = ViewRes.ExportStrings.FileSalesReport + DateTime.Now + " (.xls)";
            file.Description = desc;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // Write serializes every sheet into the stream. ToArray copies the bytes out, so
                // they outlive the stream disposed at the end of the using block.
                workbook.Write(memoryStream);
                file.File = memoryStream.ToArray();
            }

            // The entity's fil field receives the workbook bytes and beskrivning receives the
            // description text.
            var en = new Entities.exportfiler() { fil = file.File, beskrivning = file.Description };

            // The context lives only for this insert and is disposed after the response is
            // created.
            using (var repo = new FENNENOREntities())
            {
                repo.exportfiler.Add(en);
                // After SaveChanges the inserted entity carries the key the database assigned, and
                // that key is read on the next line.
                repo.SaveChanges();

                int id = en.id;

                // The body is only the new id, not the file.
                return Request.CreateResponse(HttpStatusCode.OK, id);
            }
        }

        /// <summary>
        /// Exports the same three kinds of sheet per store. Department and item groups carry
        /// StoreId in their key, and every data row starts with a store name. When both groupings
        /// stay under 65536 groups, all stores share one department sheet and one item sheet. When
        /// either grouping reaches 65536, each store in filter.StoreIds gets its own pair of sheets
        /// instead, and no 500 is returned. The file is then stored and its id returned, as in the
        /// first action.
        /// </summary>
        [Authorize]
        public HttpResponseMessage ExportStatisticsPerStore(StatisticsFilter filter)
        {
            // Culture is set first here as well, so date parsing, the description timestamp and
            // culture-aware lookups follow the caller.
            var culture = new System.Globalization.CultureInfo(filter.CultureName);
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            // Set when the department grouping reaches 65536 groups, the .xls row limit.
            bool overMaxCountRows = false;
            // Set when the item grouping reaches the same 65536-group limit.
            bool overMaxCountColumns = false;

            var workbook = new HSSFWorkbook();
            var cellStyle = workbook.CreateCellStyle();
            cellStyle.Alignment = HorizontalAlignment.Right;

            #region SheetSalesPerDay
            // Per-day tab created first for tab order; its rows are filled after the store sheets.
            ISheet sheetSalesPerDay = workbook.CreateSheet(ViewRes.ExportStrings.SheetLabelSalesPerDay);

            int dateRowIndex = 1;

            //Header row
            var dateRow = sheetSalesPerDay.CreateRow(0);
            dateRow.CreateCell(0).SetCellValue(ViewRes.ExportStrings.ColumnDate);
            dateRow.CreateCell(1).SetCellValue(ViewRes.ExportStrings.ColumnNet);

            #endregion


            // Item rows for the whole filter, later split per store by grouping on StoreId.
            var query = ChainSalesStatisticsHelper.GetGridItemDataForExport(filter);

            List<SalesStatisticsRow> rows;
            // Same selection rule as in the first action: picked items or chain suppliers derive
            // department rows from the item query, otherwise from the filter.
            if ((filter.ItemIds != null && filter.ItemIds.Any()) || (filter.ChainSupplierIds != null && filter.ChainSupplierIds.Any()))
            {
                rows = ChainSalesStatisticsHelper.GetGridDepartmentData(query);
            }
            else
            {
                rows = ChainSalesStatisticsHelper.GetGridDepartmentData(filter);
            }

            // Items are grouped by store too, so each store gets its own row per item.
            var dataGroupedByItemsPerStore = query.GroupBy(x => new { x.StoreId, x.ItemNumber, x.ItemName, x.DepartmentId })
                .ToList();

            // One group per store and department ID, so every department gets a separate row for
            // each store.
            var dataGroupedByDepartmentsPerStore = rows
                .GroupBy(x => new { x.StoreId, x.ID })
                .ToList();

            if (dataGroupedByDepartmentsPerStore != null)
            {
                overMaxCountRows = (dataGroupedByDepartmentsPerStore.Count >= 65536);
            }
            if (dataGroupedByItemsPerStore != null)
            {
                overMaxCountColumns = (dataGroupedByItemsPerStore.Count >= 65536);
            }

            // If either total reaches the limit, the layout switches to one department sheet and
            // one item sheet per store. Each of those sheets then holds only that store's groups.
            if (overMaxCountRows || overMaxCountColumns)
            {
                // A sheet pair is created for every store id in the filter, even one without data,
                // which then gets only header rows. Groups whose StoreId is absent from
                // filter.StoreIds are not written anywhere.
                foreach (int storeId in filter.StoreIds)
                {
                    // The short store name is what goes into the sheet names and the store column
                    // in this layout.
                    string storeName = ChainSalesStatisticsHelper.GetStoreNameShort(storeId);

                    if (dataGroupedByDepartmentsPerStore != null)
                    {
                        #region SheetSalesDepartment

                        // The sheet name is the short store name followed by the short label in
                        // parentheses, for example "North(Dept)" for a store named North and a
                        // label Dept.
                        ISheet sheetSalesDepartment = workbook.CreateSheet(string.Format("{0}({1})", storeName, ViewRes.ExportStrings.SheetLabelSalesDepartmentShort));

                        // Restarts at 1 for each store, because each store writes into its own
                        // fresh sheet.
                        int departmentRowIndex = 1;

                        //Header row
                        var departmentRow = sheetSalesDepartment.CreateRow(0);
                        departmentRow.CreateCell(0).SetCellValue(ViewRes.ExportStrings.ColumnStore);
                        departmentRow.CreateCell(1).SetCellValue(ViewRes.ExportStrings.ColumnName);
                        departmentRow.CreateCell(2).SetCellValue(ViewRes.ExportStrings.ColumnQuantity);
                        departmentRow.CreateCell(3).SetCellValue(ViewRes.ExportStrings.ColumnContributionMarginRatio);
                        departmentRow.CreateCell(4).SetCellValue(ViewRes.ExportStrings.ColumnNet);
                        departmentRow.CreateCell(5).SetCellValue(ViewRes.ExportStrings.ColumnContributionMargin);

                        //Data
                        var filteredDataForStore =
                            dataGroupedByDepartmentsPerStore.Where(w => w.Key.StoreId == storeId).ToList();

                        // Only this store's department groups are written, selected by the StoreId
                        // in the group key.
                        for (int i = 0; i < filteredDataForStore.Count(); i++)
                        {
                            IRow currentRow = sheetSalesDepartment.CreateRow(departmentRowIndex);
                            currentRow.CreateCell(0).SetCellValue(storeName);
                            currentRow.CreateCell(1).SetCellValue(filteredDataForStore[i].First().Name);
                            currentRow.CreateCell(2, CellType.Numeric).SetCellValue(
                                filteredDataForStore[i].Sum(x => x.Sales).ToString("#,0.#", FormatHelper.GetNumberFormat(" ", ",")));
                            currentRow.GetCell(2).CellStyle = cellStyle;
                            // Same ratio rule as elsewhere: Sum(Profit) / Sum(Revenue) * 100, with
                            // 100 when revenue totals 0.
                            currentRow.CreateCell(3, CellType.Numeric).SetCellValue(
                                (filteredDataForStore[i].Sum(x => x.Revenue) == 0 ? 100
                                    : (filteredDataForStore[i].Sum(x => x.Revenue) - filteredDataForStore[i]
                                          .Sum(x => x.Revenue - x.Profit))
                                      / filteredDataForStore[i].Sum(x => x.Revenue) * 100).ToString("#,0.0",
                                    FormatHelper.GetNumberFormat(" ", ",")));
                            currentRow.GetCell(3).CellStyle = cellStyle;
                            currentRow.CreateCell(4, CellType.Numeric).SetCellValue(
                                (filteredDataForStore[i].Sum(x => x.Revenue)).ToString("#,0.00", FormatHelper.GetNumberFormat(" ", ",")));
                            currentRow.GetCell(4).CellStyle = cellStyle;
                            currentRow.CreateCell(5, CellType.Numeric).SetCellValue(
                                (filteredDataForStore[i].Sum(x => x.Profit)).ToString("#,0.00", FormatHelper.GetNumberFormat(" ", ",")));
                            currentRow.GetCell(5).CellStyle = cellStyle;
                            departmentRowIndex++;
                        }
                        #endregion
                    }

                    // The per-store item sheet is built the same way as the department sheet
                    // above, with one extra store column leading each row.
                    if (dataGroupedByItemsPerStore != null)
                    {
                        #region SheetSalesItems

                        // Uses the same naming pattern as the department sheet, but with the short
                        // item label.
                        ISheet sheetSalesItems = workbook.CreateSheet(string.Format("{0}({1})", storeName, ViewRes.ExportStrings.SheetLabelSalesItemShort));

                        int itemRowIndex = 1;

                        //Header row
                        var itemRow = sheetSalesItems.CreateRow(0);
                        itemRow.CreateCell(0).SetCellValue(ViewRes.ExportStrings.ColumnStore);
                        itemRow.CreateCell(1).SetCellValue(ViewRes.ExportStrings.ColumnItemNumber);
                        itemRow.CreateCell(2).SetCellValue(ViewRes.ExportStrings.ColumnName);
                        itemRow.CreateCell(3).SetCellValue(ViewRes.ExportStrings.ColumnQuantity);
                        itemRow.CreateCell(4).SetCellValue(ViewRes.ExportStrings.ColumnContributionMarginRatio);
                        itemRow.CreateCell(5).SetCellValue(ViewRes.ExportStrings.ColumnNet);
                        itemRow.CreateCell(6).SetCellValue(ViewRes.ExportStrings.ColumnContributionMargin);
                        itemRow.CreateCell(7).SetCellValue(ViewRes.ExportStrings.ColumnDepartment);
                        itemRow.CreateCell(8).SetCellValue(ViewRes.ExportStrings.ColumnSupplier);
                        itemRow.CreateCell(9).SetCellValue(ViewRes.ExportStrings.ColumnBuyPrice);
                        itemRow.CreateCell(10).SetCellValue(ViewRes.ExportStrings.ColumnSellPrice);
                        itemRow.CreateCell(11).SetCellValue(ViewRes.ExportStrings.ColumnQuantityDelivered);
                        itemRow.CreateCell(12).SetCellValue(ViewRes.ExportStrings.ColumnDateFirstDelivered);

                        //Data
                        var filteredDataForStore =
                            dataGroupedByItemsPerStore.Where(w => w.First().StoreId == storeId).ToList();

                        // When this store has no item groups, its sheet keeps only the header row.
                        if (filteredDataForStore.Any())
                        {
                            for (int i = 0; i < filteredDataForStore.Count(); i++)
                            {
                                IRow currentRow = sheetSalesItems.CreateRow(itemRowIndex);
                                currentRow.CreateCell(0).SetCellValue(storeName);
                                currentRow.CreateCell(1).SetCellValue(filteredDataForStore[i].First().ItemNumber.Trim());
                                currentRow.CreateCell(2).SetCellValue(filteredDataForStore[i].First().ItemName.Trim());
                                currentRow.CreateCell(3, CellType.Numeric).SetCellValue(filteredDataForStore[i].Sum(x => x.AmountSold)
                                    .ToString("#,0.#", FormatHelper.GetNumberFormat(" ", ",")));
                                currentRow.GetCell(3).CellStyle = cellStyle;
                                currentRow.CreateCell(4, CellType.Numeric).SetCellValue(
                                    (filteredDataForStore[i].Sum(x => x.Net) == 0 ? 100
                                        : (filteredDataForStore[i].Sum(x => x.Net) - filteredDataForStore[i]
                                              .Sum(x => x.Net - x.Profit))
                                          / filteredDataForStore[i].Sum(x => x.Net) * 100).ToString("#,0.0",
                                        FormatHelper.GetNumberFormat(" ", ",")));
                                currentRow.GetCell(4).CellStyle = cellStyle;
                                currentRow.CreateCell(5, CellType.Numeric).SetCellValue(filteredDataForStore[i].Sum(x => x.Net)
                                    .ToString("#,0.00", FormatHelper.GetNumberFormat(" ", ",")));
                                currentRow.GetCell(5).CellStyle = cellStyle;
                                currentRow.CreateCell(6, CellType.Numeric).SetCellValue(filteredDataForStore[i].Sum(x => x.Profit)
                                    .ToString("#,0.00", FormatHelper.GetNumberFormat(" ", ",")));
                                currentRow.GetCell(6).CellStyle = cellStyle;
                                currentRow.CreateCell(7).SetCellValue(filteredDataForStore[i].First().DepartmentName);
                                currentRow.CreateCell(8).SetCellValue(filteredDataForStore[i].First().SupplierName);
                                // Buy and sell prices come from the first row, as in the
                                // whole-selection export.
                                currentRow.CreateCell(9, CellType.Numeric).SetCellValue(filteredDataForStore[i].First().InPrice
                                    .ToString("#,0.00", FormatHelper.GetNumberFormat(" ", ",")));
                                currentRow.GetCell(9).CellStyle = cellStyle;
                                currentRow.CreateCell(10, CellType.Numeric).SetCellValue(filteredDataForStore[i].First().SellPrice
                                    .ToString("#,0.00", FormatHelper.GetNumberFormat(" ", ",")));
                                currentRow.GetCell(10).CellStyle = cellStyle;
                                currentRow.CreateCell(11, CellType.Numeric).SetCellValue(filteredDataForStore[i].Sum(x => x.QuantityDelivered)
                                    .ToString("#,0.#", FormatHelper.GetNumberFormat(" ", ",")));
                                currentRow.GetCell(11).CellStyle = cellStyle;
                                // Earliest non-null delivery date in the group, or an empty string
                                // when none of its rows has one.
                                string dateFirstDelivered = filteredDataForStore[i].Min(x => x.DateFirstDelivered) != null
                                    ? filteredDataForStore[i].Min(x => x.DateFirstDelivered).Value.ToString("yyyy-MM-dd")
                                    : "";
                                currentRow.CreateCell(12).SetCellValue(dateFirstDelivered);
                                // In this action the date cell also receives the right-aligned
                                // style.
                                currentRow.GetCell(12).CellStyle = cellStyle;
                                itemRowIndex++;
                            }
                        }

                        #endregion
                    }
                }
            }

            else
            {
                #region SheetSalesDepartment

                // Both groupings are under the limit, so one department sheet and one item sheet
                // are created before the store loop. Every store appends to them, which is why
                // departmentRowIndex and itemRowIndex keep counting across stores.
                ISheet sheetSalesDepartmentd = workbook.CreateSheet(ViewRes.ExportStrings.SheetLabelSalesDepartment);

                int departmentRowIndex = 1;

                //Header row
                var departmentRow = sheetSalesDepartmentd.CreateRow(0);
                departmentRow.CreateCell(0).SetCellValue(ViewRes.ExportStrings.ColumnStore);
                departmentRow.CreateCell(1).SetCellValue(ViewRes.ExportStrings.ColumnName);
                departmentRow.CreateCell(2).SetCellValue(ViewRes.ExportStrings.ColumnQuantity);
                departmentRow.CreateCell(3).SetCellValue(ViewRes.ExportStrings.ColumnContributionMarginRatio);
                departmentRow.CreateCell(4).SetCellValue(ViewRes.ExportStrings.ColumnNet);
                departmentRow.CreateCell(5).SetCellValue(ViewRes.ExportStrings.ColumnContributionMargin);
                #endregion

                #region SheetSalesItems

                ISheet sheetSalesItems = workbook.CreateSheet(ViewRes.ExportStrings.SheetLabelSalesItem);

                int itemRowIndex = 1;

                //Header row
                var itemRow = sheetSalesItems.CreateRow(0);
                itemRow.CreateCell(0).SetCellValue(ViewRes.ExportStrings.ColumnStore);
                itemRow.CreateCell(1).SetCellValue(ViewRes.ExportStrings.ColumnItemNumber);
                itemRow.CreateCell(2).SetCellValue(ViewRes.ExportStrings.ColumnName);
                itemRow.CreateCell(3).SetCellValue(ViewRes.ExportStrings.ColumnQuantity);
                itemRow.CreateCell(4).SetCellValue(ViewRes.ExportStrings.ColumnContributionMarginRatio);
                itemRow.CreateCell(5).SetCellValue(ViewRes.ExportStrings.ColumnNet);
                itemRow.CreateCell(6).SetCellValue(ViewRes.ExportStrings.ColumnContributionMargin);
                itemRow.CreateCell(7).SetCellValue(ViewRes.ExportStrings.ColumnDepartment);
                itemRow.CreateCell(8).SetCellValue(ViewRes.ExportStrings.ColumnSupplier);
                itemRow.CreateCell(9).SetCellValue(ViewRes.ExportStrings.ColumnBuyPrice);
                itemRow.CreateCell(10).SetCellValue(ViewRes.ExportStrings.ColumnSellPrice);
                itemRow.CreateCell(11).SetCellValue(ViewRes.ExportStrings.ColumnQuantityDelivered);
                itemRow.CreateCell(12).SetCellValue(ViewRes.ExportStrings.ColumnDateFirstDelivered);

                #endregion

                // Stores are written in filter.StoreIds order. A store id listed twice has its
                // rows written twice.
                foreach (int storeId in filter.StoreIds)
                {
                    // In this layout the store column uses GetStoreName, not the short name used
                    // for the split sheets.
                    string storeName = ChainSalesStatisticsHelper.GetStoreName(storeId);

                    if (dataGroupedByDepartmentsPerStore != null)
                    {
                        #region SheetSalesDepartment

                        //Data
                        var filteredDataForStore =
                            dataGroupedByDepartmentsPerStore.Where(w => w.Key.StoreId == storeId).ToList();

                        // This store's department groups are appended after the rows of the stores
                        // before it.
                        for (int i = 0; i < filteredDataForStore.Count(); i++)
                        {
                            // The row index is shared across the store loop, so rows from
                            // different stores never overwrite each other.
                            IRow currentRow = sheetSalesDepartmentd.CreateRow(departmentRowIndex);
                            currentRow.CreateCell(0).SetCellValue(storeName);
                            currentRow.CreateCell(1).SetCellValue(filteredDataForStore[i].First().Name);
                            currentRow.CreateCell(2, CellType.Numeric).SetCellValue(
                                filteredDataForStore[i].Sum(x => x.Sales).ToString("#,0.#", FormatHelper.GetNumberFormat(" ", ",")));
                            currentRow.GetCell(2).CellStyle = cellStyle;
                            currentRow.CreateCell(3, CellType.Numeric).SetCellValue(
                                (filteredDataForStore[i].Sum(x => x.Revenue) == 0 ? 100
                                    : (filteredDataForStore[i].Sum(x => x.Revenue) - filteredDataForStore[i]
                                          .Sum(x => x.Revenue - x.Profit))
                                      / filteredDataForStore[i].Sum(x => x.Revenue) * 100).ToString("#,0.0",
                                    FormatHelper.GetNumberFormat(" ", ",")));
                            currentRow.GetCell(3).CellStyle = cellStyle;
                            currentRow.CreateCell(4, CellType.Numeric).SetCellValue(
                                (filteredDataForStore[i].Sum(x => x.Revenue)).ToString("#,0.00",
                                    FormatHelper.GetNumberFormat(" ", ",")));
                            currentRow.GetCell(4).CellStyle = cellStyle;
                            currentRow.CreateCell(5, CellType.Numeric).SetCellValue(
                                (filteredDataForStore[i].Sum(x => x.Profit)).ToString("#,0.00", FormatHelper.GetNumberFormat(" ", ",")));
                            currentRow.GetCell(5).CellStyle = cellStyle;
                            departmentRowIndex++;
                        }
                        #endregion
                    }

                    if (dataGroupedByItemsPerStore != null)
                    {
                        #region SheetSalesItems
                        //Data
                        var filteredDataForStore =
                            dataGroupedByItemsPerStore.Where(w => w.First().StoreId == storeId).ToList();

                        if (filteredDataForStore.Any())
                        {
                            // Item groups for this store are appended after those of earlier
                            // stores in the same sheet.
                            for (int i = 0; i < filteredDataForStore.Count(); i++)
                            {
                                // itemRowIndex continues from the previous store, so the total
                                // stays under the 65536 rows already checked.
                                IRow currentRow = sheetSalesItems.CreateRow(itemRowIndex);
                                currentRow.CreateCell(0).SetCellValue(storeName);
                                currentRow.CreateCell(1).SetCellValue(filteredDataForStore[i].First().ItemNumber.Trim());
                                currentRow.CreateCell(2).SetCellValue(filteredDataForStore[i].First().ItemName.Trim());
                                currentRow.CreateCell(3, CellType.Numeric).SetCellValue(filteredDataForStore[i].Sum(x => x.AmountSold)
                                    .ToString("#,0.#", FormatHelper.GetNumberFormat(" ", ",")));
                                currentRow.GetCell(3).CellStyle = cellStyle;
                                currentRow.CreateCell(4, CellType.Numeric).SetCellValue(
                                    (filteredDataForStore[i].Sum(x => x.Net) == 0 ? 100
                                        : (filteredDataForStore[i].Sum(x => x.Net) - filteredDataForStore[i]
                                              .Sum(x => x.Net - x.Profit))
                                          / filteredDataForStore[i].Sum(x => x.Net) * 100).ToString("#,0.0",
                                        FormatHelper.GetNumberFormat(" ", ",")));
                                currentRow.GetCell(4).CellStyle = cellStyle;
                                currentRow.CreateCell(5, CellType.Numeric).SetCellValue(filteredDataForStore[i].Sum(x => x.Net)
                                    .ToString("#,0.00", FormatHelper.GetNumberFormat(" ", ",")));
                                currentRow.GetCell(5).CellStyle = cellStyle;
                                currentRow.CreateCell(6, CellType.Numeric).SetCellValue(filteredDataForStore[i].Sum(x => x.Profit)
                                    .ToString("#,0.00", FormatHelper.GetNumberFormat(" ", ",")));
                                currentRow.GetCell(6).CellStyle = cellStyle;
                                currentRow.CreateCell(7).SetCellValue(filteredDataForStore[i].First().DepartmentName);
                                currentRow.CreateCell(8).SetCellValue(filteredDataForStore[i].First().SupplierName);
                                currentRow.CreateCell(9, CellType.Numeric).SetCellValue(filteredDataForStore[i].First().InPrice
                                    .ToString("#,0.00", FormatHelper.GetNumberFormat(" ", ",")));
                                currentRow.GetCell(9).CellStyle = cellStyle;
                                currentRow.CreateCell(10, CellType.Numeric).SetCellValue(filteredDataForStore[i].First().SellPrice
                                    .ToString("#,0.00", FormatHelper.GetNumberFormat(" ", ",")));
                                currentRow.GetCell(10).CellStyle = cellStyle;
                                currentRow.CreateCell(11, CellType.Numeric).SetCellValue(filteredDataForStore[i].Sum(x => x.QuantityDelivered)
                                    .ToString("#,0.#", FormatHelper.GetNumberFormat(" ", ",")));
                                currentRow.GetCell(11).CellStyle = cellStyle;
                                string dateFirstDelivered = filteredDataForStore[i].Min(x => x.DateFirstDelivered) != null
                                    ? filteredDataForStore[i].Min(x => x.DateFirstDelivered).Value.ToString("yyyy-MM-dd")
                                    : "";
                                currentRow.CreateCell(12).SetCellValue(dateFirstDelivered);
                                currentRow.GetCell(12).CellStyle = cellStyle;
                                itemRowIndex++;

                            }
                        }
                        #endregion
                    }

                }
            }

            //Sheet with sales per date
            DateTime startDate = DateTime.Parse(filter.StartDate);
            // Parsed with the caller's culture; an unparsable value throws here and nothing is
            // stored.
            DateTime endDate = DateTime.Parse(filter.EndDate);


            // Per-day totals span all selected stores together in both layouts; this sheet is
            // never split by store.
            if ((filter.ItemIds != null && filter.ItemIds.Any()) || (filter.ChainSupplierIds != null && filter.ChainSupplierIds.Any()))
            {
                // Inclusive loop as in the first action: each calendar day from start to end gets
                // one row, even days with zero sales.
                while (startDate <= endDate)
                {
                    var currentRow = sheetSalesPerDay.CreateRow(dateRowIndex);

                    currentRow.CreateCell(0).SetCellValue(startDate.ToString("yyyy-MM-dd"));
                    currentRow.CreateCell(1).SetCellValue(query.Where(w => w.Date.Date == startDate.Date).Sum(x => x.Net).ToString("#,0.00", FormatHelper.GetNumberFormat(" ", ",")));

                    dateRowIndex++;
                    startDate = startDate.AddDays(1);
                }
            }
            else
            {
                // Without an item or chain-supplier selection, day totals come from the department
                // rows rather than the item query.
                while (startDate <= endDate)
                {
                    var currentRow = sheetSalesPerDay.CreateRow(dateRowIndex);

                    currentRow.CreateCell(0).SetCellValue(startDate.ToString("yyyy-MM-dd"));
                    // Sums Revenue of the department rows whose SalesDate falls on this day,
                    // across every store.
                    currentRow.CreateCell(1).SetCellValue(rows.Where(w => w.SalesDate.Date == startDate.Date).Sum(x => x.Revenue).ToString("#,0.00", FormatHelper.GetNumberFormat(" ", ",")));

                    dateRowIndex++;
                    startDate = startDate.AddDays(1);
                }
            }

            // Serializing and storing the workbook follow the same steps as in the first action.
            var file = new ExportFile();
            var desc = ViewRes.ExportStrings.FileSalesReport + DateTime.Now + " (.xls)";
            file.Description = desc;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // The complete workbook, including every per-store sheet, is serialized here into
                // a single byte array.
                workbook.Write(memoryStream);
                file.File = memoryStream.ToArray();
            }

            var en = new Entities.exportfiler() { fil = file.File, beskrivning = file.Description };

            // One insert per export; the context is disposed once the response carrying the id is
            // built.
            using (var repo = new FENNENOREntities())
            {
                repo.exportfiler.Add(en);
                repo.SaveChanges();

                int id = en.id;

                // The client receives the new export id with status 200 in both layouts.
                return Request.CreateResponse(HttpStatusCode.OK, id);
            }
        }
    }
}
