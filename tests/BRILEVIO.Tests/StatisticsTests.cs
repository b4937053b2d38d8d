/*
 * Checks the head-office statistics, export, shelf-warmer, sales-per-hour and detailed-statistics
 * endpoints against one shared set of posted sales. StatisticsSales is an xUnit class fixture. Its
 * constructor runs once for StatisticsTests and creates two stores, links their departments to one
 * chain department, posts an exchange rate and four receipts, and then confirms the rows were
 * stored. Each test signs in and queries an endpoint for the fixture's days. It keeps only the
 * fixture stores' rows through Ours, picks single rows with Row, and compares amounts that follow
 * from the posted receipts and the 0.5 rate.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace BRILEVIO.Tests
{
    /// <summary>
    /// Sales of two stores on two days, posted as HKService posts them (Sales/Post). The stores are
    /// in two countries with their own currencies; store B's currency is worth 0.5 of store A's in a
    /// rate period that covers today and both days. Both store departments (till group 10) are
    /// linked to one chain department. The days are random in the 2030s-2070s, so no other test
    /// sells on them.
    /// Both items were delivered on Day1 - 5.
    ///   A: item bought at 60; receipt 1001 on Day1 10:00, net 200, qty 2; receipt 1002 on Day2
    ///      10:30, net 100, qty 1.
    ///   B: item bought at 50; receipt 2001 on Day1 10:00, net 300, qty 3;
    ///      receipt 2002 on Day2 11:00, net 100, qty 1, leaving 4 in stock.
    /// </summary>
    public class StatisticsSales
    {
        /// <summary>
        /// The two selling stores; the tests read their Store, DepartmentId and ItemId and build
        /// receipts through them.
        /// </summary>
        public SalesStore A, B;
        public DateTime Day1, Day2;
        /// <summary>
        /// The chain department that both store departments are linked to; department and item
        /// statistics report under its id and name.
        /// </summary>
        public int ChainDepartmentId;
        public string ChainDepartmentName;

        public StatisticsSales()
        {
            // Api.Unique makes the days and the chain department's name differ between runs. u %
            // 15000 keeps Day1 within about 41 years of 2031-01-01; for example, u = 400 gives
            // 2032-02-05.
            int u = Api.Unique;
            Day1 = new DateTime(2031, 1, 1).AddDays(u % 15000);
            Day2 = Day1.AddDays(1);
            ChainDepartmentName = "Skor " + u;
            using (var api = Api.SignedIn())
            {
                // Each store's item is delivered five days before Day1 at buy price 60 or 50; the
                // export test reads that delivery date back.
                A = SalesStore.Create(api, 60, Day1.AddDays(-5));
                B = SalesStore.Create(api, 50, Day1.AddDays(-5));
                // The chain department lives in A's region. The link call takes both store
                // department ids followed by the chain id in one array.
                ChainDepartmentId = PriceData.ChainDepartment(A.Store.RegionId, ChainDepartmentName);
                api.Post("ChainDepartments/LinkDepartments", new[] { A.DepartmentId, B.DepartmentId, ChainDepartmentId });
                // Rate 0.5 on B's currency, valid from yesterday until ten days after Day2, so it
                // covers both sale days and today. No rate is posted for A's currency, and the
                // last SalesStatistics check relies on that.
                api.Post("ExchangeRate", new { Currency = new { Id = B.Store.CurrencyId }, DateFrom = DateTime.Today.AddDays(-1), DateTo = Day2.AddDays(10), Rate = 0.5m });
                // Each row passes net, quantity, buy price and stock; each store's stock goes from
                // 5 to 4 across its two receipts, and the shelf-warmer test reads B's 4.
                var posted = api.Post("Sales/Post", new[]
                {
                    A.Sale(1001, new[] { A.Row(200, 2, 60, stock: 5) }, day: Day1.AddHours(10)),
                    A.Sale(1002, new[] { A.Row(100, 1, 60, stock: 4) }, day: Day2.AddHours(10.5)),
                    B.Sale(2001, new[] { B.Row(300, 3, 50, stock: 5) }, day: Day1.AddHours(10)),
                    B.Sale(2002, new[] { B.Row(100, 1, 50, stock: 4) }, day: Day2.AddHours(11))
                });
                // One statistikForsaljning row per receipt is expected. Fewer means the post
                // partly failed, so the constructor throws with the response body instead of
                // letting every test fail on odd totals.
                if (posted.StatusCode != HttpStatusCode.OK || Api.Scalar("SELECT COUNT(*) FROM statistikForsaljning WHERE butikregisterid IN (@a, @b)", "@a", A.Store.Id, "@b", B.Store.Id) != 4)
                    throw new InvalidOperationException("posting the sales failed: " + posted.Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>
        /// Day1 through Day2 in yyyy-MM-dd, used as the query string by the list endpoints.
        /// </summary>
        public string Period => "fromDate=" + Day1.ToString("yyyy-MM-dd") + "&toDate=" + Day2.ToString("yyyy-MM-dd");

        /// <summary>The rows of a statistics answer that belong to the two stores.</summary>
        public List<JToken> Ours(HttpResponseMessage response, string storeField = "StoreId")
        {
            // Other tests' stores can appear in the same answer, so only rows whose store field
            // matches A or B are kept. storeField allows filtering answers that name the store
            // column differently.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return Api.Read<JArray>(response).Where(r => (int)r[storeField] == A.Store.Id || (int)r[storeField] == B.Store.Id).ToList();
        }

        /// <summary>
        /// Single throws on zero or several matches, so every call also asserts exactly one row per
        /// store and day. The time of day is dropped before the date is compared.
        /// </summary>
        public JToken Row(IEnumerable<JToken> rows, SalesStore store, DateTime day, string dateField = "Date") =>
            rows.Single(r => (int)r["StoreId"] == store.Store.Id && ((DateTime)r[dateField]).Date == day);
    }

    /// <summary>
    /// xUnit builds one StatisticsSales and hands it to every test here, so the sales are posted
    /// only once.
    /// </summary>
    public class StatisticsTests : IClassFixture<StatisticsSales>
    {
        private readonly StatisticsSales _s;

        public StatisticsTests(StatisticsSales sales)
        {
            _s = sales;
        }

        private int CurrencyA => _s.A.Store.CurrencyId;
        private int CurrencyB => _s.B.Store.CurrencyId;

        [Fact]
        public void SalesTotalsPerPeriodAndCurrency()
        {
            using (var api = Api.SignedIn())
            {
                // All stores, in A's currency: B's amounts are converted at 0.5, A's stay.
                var rows = _s.Ours(api.Get("SalesStatistics?" + _s.Period + "&currencyId=" + CurrencyA));
                // Two stores times two days. A's Day1: net 200, in price 2 x 60 = 120, profit 80,
                // two items on one receipt.
                Assert.Equal(4, rows.Count);
                var a1 = _s.Row(rows, _s.A, _s.Day1);
                Assert.Equal(new[] { 200m, 120m, 80m, 2m, 1m }, new[] { (decimal)a1["Net"], (decimal)a1["InPrice"], (decimal)a1["Profit"], (decimal)a1["Amount"], (decimal)a1["Reciepts"] });
                var b1 = _s.Row(rows, _s.B, _s.Day1);
                // B's Day1 at 0.5: net 300 x 0.5 = 150, in price 3 x 50 x 0.5 = 75, profit 75.
                Assert.Equal(new[] { 150m, 75m, 75m }, new[] { (decimal)b1["Net"], (decimal)b1["InPrice"], (decimal)b1["Profit"] });
                Assert.True(rows.All(r => (bool)r["ValidExchangeRate"]));

                // Store B only, in B's currency: unchanged.
                rows = _s.Ours(api.Post("SalesStatistics?" + _s.Period + "&currencyId=" + CurrencyB, new[] { 0, _s.B.Store.Id }));
                // The posted store list limits the answer to B, two rows. In B's own currency the
                // nets come back as posted.
                Assert.Equal(2, rows.Count);
                Assert.Equal(300m, (decimal)_s.Row(rows, _s.B, _s.Day1)["Net"]);
                Assert.Equal(100m, (decimal)_s.Row(rows, _s.B, _s.Day2)["Net"]);

                // A's currency has no rate into B's: A's amounts stay and are flagged.
                var a = _s.Ours(api.Post("SalesStatistics?" + _s.Period + "&currencyId=" + CurrencyB, new[] { _s.A.Store.Id }));
                // With no rate from A's currency into B's, A's 200 comes back unconverted and
                // ValidExchangeRate is false.
                Assert.Equal(200m, (decimal)_s.Row(a, _s.A, _s.Day1)["Net"]);
                Assert.False((bool)_s.Row(a, _s.A, _s.Day1)["ValidExchangeRate"]);
            }
        }

        [Fact]
        public void DepartmentStatisticsPerPeriodAndCurrency()
        {
            using (var api = Api.SignedIn())
            {
                var rows = _s.Ours(api.Get("SalesStatisticsDepartments?" + _s.Period + "&currencyId=" + CurrencyA));
                Assert.Equal(4, rows.Count);
                // Every row carries the chain department the fixture linked both store departments
                // to.
                Assert.True(rows.All(r => (string)r["ChainDepartmentName"] == _s.ChainDepartmentName && (int)r["ChainDepartmentId"] == _s.ChainDepartmentId));
                Assert.Equal(200m, (decimal)_s.Row(rows, _s.A, _s.Day1)["Net"]);
                Assert.Equal(150m, (decimal)_s.Row(rows, _s.B, _s.Day1)["Net"]);
                // B's Day2 in price: 1 x 50 x 0.5 = 25.
                Assert.Equal(25m, (decimal)_s.Row(rows, _s.B, _s.Day2)["InPrice"]);

                rows = _s.Ours(api.Post("SalesStatisticsDepartments?" + _s.Period + "&currencyId=" + CurrencyA, new[] { _s.A.Store.Id }));
                // Store A alone, ordered by date: 200 then 100, unchanged because A's currency is
                // the target.
                Assert.Equal(new[] { 200m, 100m }, rows.OrderBy(r => (DateTime)r["Date"]).Select(r => (decimal)r["Net"]));
            }
        }

        [Fact]
        public void ItemStatisticsPerPeriodAndCurrency()
        {
            using (var api = Api.SignedIn())
            {
                var rows = _s.Ours(api.Get("SalesStatisticsItems?" + _s.Period + "&currencyId=" + CurrencyA));
                Assert.Equal(4, rows.Count);
                // Both stores sell an item with the same number and name. DepartmentId here is the
                // chain department's id.
                Assert.True(rows.All(r => (string)r["ItemNumber"] == "SKO-1" && (string)r["ItemName"] == "Sko svart" && (int)r["DepartmentId"] == _s.ChainDepartmentId));
                var b1 = _s.Row(rows, _s.B, _s.Day1);
                // B's Day1: 3 sold, net 300 x 0.5 = 150, profit (300 - 3 x 50) x 0.5 = 75.
                Assert.Equal(new[] { 3m, 150m, 75m }, new[] { (decimal)b1["AmountSold"], (decimal)b1["Net"], (decimal)b1["Profit"] });
                Assert.Equal(_s.B.ItemId, (int)b1["StoreItemId"]);

                rows = _s.Ours(api.Post("SalesStatisticsItems?" + _s.Period + "&currencyId=" + CurrencyB, new[] { _s.B.Store.Id }));
                // B in its own currency, ordered by date: 300 then 100.
                Assert.Equal(new[] { 300m, 100m }, rows.OrderBy(r => (DateTime)r["Date"]).Select(r => (decimal)r["Net"]));
            }
        }

        [Fact]
        public void SalesPerStoreWithTheDaysAndTheMonthsRows()
        {
            var stores = new[] { _s.A.Store.Id, _s.B.Store.Id };
            using (var api = Api.SignedIn())
            {
                // EndDate is the day after Day2, so both sale days fall inside the range.
                var post = new { StartDate = _s.Day1, EndDate = _s.Day2.AddDays(1), StoreIDs = stores, CurrencyId = CurrencyA };
                var perStore = Api.Read<JArray>(api.Post("SalesPerStore/Post", post));
                // One row per store plus a total row, which comes last.
                Assert.Equal(3, perStore.Count);
                var a = perStore.Single(r => (int)r["StoreId"] == _s.A.Store.Id);
                // A: two receipts count as two customers, net 200 + 100 = 300, no refunds, and an
                // average of 300 / 2 = 150.
                Assert.Equal(new[] { 2m, 300m, 0m, 300m, 150m }, new[] { (decimal)a["AmountOfCustomers"], (decimal)a["SalesNetAmount"], (decimal)a["RefundNetAmount"], (decimal)a["TotalSales"], (decimal)a["AverageSalesPerCustomer"] });
                // B converted: (300 + 100) x 0.5 = 200.
                Assert.Equal(200m, (decimal)perStore.Single(r => (int)r["StoreId"] == _s.B.Store.Id)["SalesNetAmount"]);
                var total = perStore.Last();
                // The total row has StoreId -1, 2 + 2 = 4 customers and 300 + 200 = 500.
                Assert.Equal(new[] { -1m, 4m, 500m }, new[] { (decimal)total["StoreId"], (decimal)total["AmountOfCustomers"], (decimal)total["TotalSales"] });

                // The day's sold rows: net x quantity, converted.
                var day = Api.Read<JArray>(api.Post("SalesPerStore/GetStatisticsCurrentDate",
                    new { StartDate = _s.Day1, EndDate = _s.Day1.AddDays(1).AddSeconds(-1), StoreIDs = stores, CurrencyId = CurrencyA }));
                // The window ends one second before Day2, so only Day1 counts. A: 200 x 2 = 400;
                // B: 300 x 3 x 0.5 = 450.
                Assert.Equal(400m, (decimal)day.Single(r => (int)r["StoreId"] == _s.A.Store.Id)["Turnover"]);
                Assert.Equal(450m, (decimal)day.Single(r => (int)r["StoreId"] == _s.B.Store.Id)["Turnover"]);

                // The month's statistics rows up to the end date.
                var month = Api.Read<JArray>(api.Post("SalesPerStore/GetStatisticsCurrentMonth",
                    new { StartDate = _s.Day1, EndDate = _s.Day2, StoreIDs = stores, CurrencyId = CurrencyA }));
                // Four rows, two per store. B's turnover here is the net converted without
                // multiplying by quantity: 300 x 0.5 = 150 and 100 x 0.5 = 50.
                Assert.Equal(4, month.Count);
                Assert.Equal(new[] { 150m, 50m }, month.Where(r => (int)r["StoreId"] == _s.B.Store.Id).OrderBy(r => (DateTime)r["Date"]).Select(r => (decimal)r["Turnover"]));
            }
        }

        [Fact]
        public void DailySalesOfAllStores()
        {
            using (var api = Api.SignedIn())
            {
                var days = Api.Read<JArray>(api.Get("DailySales?startDate=" + _s.Day1.ToString("yyyy-MM-dd") + "&endDate=" + _s.Day2.ToString("yyyy-MM-dd")));
                // No store filter, so a count of 2 holds only while no other test sells on these
                // random days.
                Assert.Equal(2, days.Count);
                Assert.Equal(_s.Day1, (DateTime)days[0]["Day"]);
                // Day1 over both stores, unconverted: 2 + 3 = 5 items, net 200 x 2 + 300 x 3 =
                // 1300; the VAT sum 325 is a quarter of that.
                Assert.Equal(new[] { 5m, 1300m, 325m }, new[] { (decimal)days[0]["AmountOfItems"], (decimal)days[0]["NetSum"], (decimal)days[0]["VatSum"] });
                // Day2: 100 + 100, each with quantity 1.
                Assert.Equal(200m, (decimal)days[1]["NetSum"]);
            }
        }

        [Fact]
        public void DailySalesPerRegion()
        {
            using (var api = Api.SignedIn())
            {
                var regions = Api.Read<JArray>(api.Get("DailySalesPerRegion?startDate=" + _s.Day1.ToString("yyyy-MM-dd") + "&endDate=" + _s.Day2.ToString("yyyy-MM-dd")));
                var a = regions.Single(r => (int)r["Region"]["Id"] == _s.A.Store.RegionId)["DailySales"];
                // A's region: 200 x 2 = 400 on Day1 and 100 on Day2. B's region is also
                // unconverted: 300 x 3 = 900, then 100.
                Assert.Equal(new[] { 400m, 100m }, a.Select(d => (decimal)d["NetSum"]));
                var b = regions.Single(r => (int)r["Region"]["Id"] == _s.B.Store.RegionId)["DailySales"];
                Assert.Equal(new[] { 900m, 100m }, b.Select(d => (decimal)d["NetSum"]));
                Assert.Equal(3m, (decimal)b[0]["AmountOfItems"]);
            }
        }

        /// <summary>
        /// Reads the bytes of a stored export straight from the exportfiler table, using the id
        /// that the export endpoint returned.
        /// </summary>
        private static byte[] ExportedFile(int id)
        {
            using (var con = new SqlConnection(Api.Db))
            using (var cmd = new SqlCommand("SELECT fil FROM exportfiler WHERE id = @id", con))
            {
                cmd.Parameters.AddWithValue("@id", id);
                con.Open();
                return (byte[])cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Every cell of one row as its displayed text, so amounts are compared as
        /// culture-formatted strings.
        /// </summary>
        private static string[] Cells(ISheet sheet, int row) => sheet.GetRow(row).Cells.Select(c => c.ToString()).ToArray();

        [Fact]
        public void StatisticsExportsAreXlsFiles()
        {
            // sv-SE gives Swedish sheet names and comma decimals, as in 350,00.
            var filter = new
            {
                CultureName = "sv-SE", StartDate = _s.Day1.ToString("yyyy-MM-dd"), EndDate = _s.Day2.ToString("yyyy-MM-dd"),
                StoreIds = new[] { _s.A.Store.Id, _s.B.Store.Id }, CurrencyId = CurrencyA
            };
            using (var api = Api.SignedIn())
            {
                var r = api.Post("Export/ExportStatisticsSelectedRows", filter);
                Assert.Equal(HttpStatusCode.OK, r.StatusCode);
                // The export answers with the id of the stored file; the bytes are fetched by that
                // id and opened as an xls workbook.
                var book = new HSSFWorkbook(new MemoryStream(ExportedFile(Api.Read<int>(r))));
                Assert.Equal(new[] { "Dag per Dag", "Sålda varugrupper", "Sålda artiklar" }, Enumerable.Range(0, book.NumberOfSheets).Select(book.GetSheetName));
                var days = book.GetSheetAt(0);
                Assert.Equal(new[] { "Datum", "Netto" }, Cells(days, 0));
                // Day1 over both stores in A's currency: 200 + 300 x 0.5 = 350. Day2: 100 + 100 x
                // 0.5 = 150.
                Assert.Equal(new[] { _s.Day1.ToString("yyyy-MM-dd"), "350,00" }, Cells(days, 1));
                Assert.Equal(new[] { _s.Day2.ToString("yyyy-MM-dd"), "150,00" }, Cells(days, 2));
                // The chain department over both stores: 2 + 1 + 3 + 1 = 7 sold, net 300 + 200 =
                // 500, profit (300 - 180) + (200 - 100) = 220, and 220 / 500 gives 44,0 percent.
                Assert.Equal(new[] { _s.ChainDepartmentName, "7", "44,0", "500,00", "220,00" }, Cells(book.GetSheetAt(1), 1));
                var item = Cells(book.GetSheetAt(2), 1);
                Assert.Equal(new[] { "SKO-1", "Sko svart", "7" }, item.Take(3));
                Assert.Equal(_s.ChainDepartmentName, item[6]);
                // Column 11 of the item row is the item's delivery date, five days before Day1.
                Assert.Equal(_s.Day1.AddDays(-5).ToString("yyyy-MM-dd"), item[11]);

                r = api.Post("Export/ExportStatisticsPerStore", filter);
                Assert.Equal(HttpStatusCode.OK, r.StatusCode);
                book = new HSSFWorkbook(new MemoryStream(ExportedFile(Api.Read<int>(r))));
                // In this export the sheets are looked up by name.
                var departments = book.GetSheet("Sålda varugrupper");
                Assert.Equal(new[] { "Butik", "Namn", "Antal", "Täckningsbidragsgrad", "Netto", "Täckningsbidrag" }, Cells(departments, 0));
                // A: 3 sold, profit 120 of net 300 is 40,0 percent. B: 4 sold, 100 of 200 is 50,0
                // percent.
                Assert.Equal(new[] { _s.A.Store.Name, _s.ChainDepartmentName, "3", "40,0", "300,00", "120,00" }, Cells(departments, 1));
                Assert.Equal(new[] { _s.B.Store.Name, _s.ChainDepartmentName, "4", "50,0", "200,00", "100,00" }, Cells(departments, 2));
                var items = book.GetSheet("Sålda artiklar");
                Assert.Equal(new[] { _s.A.Store.Name, "SKO-1", "Sko svart", "3" }, Cells(items, 1).Take(4));
                Assert.Equal(new[] { _s.B.Store.Name, "SKO-1", "Sko svart", "4" }, Cells(items, 2).Take(4));
                // Each store's sell price once, though it sold the item on two days.
                Assert.Equal(new[] { "120,00", "100,00" }, new[] { Cells(items, 1)[10], Cells(items, 2)[10] });
                // The per-store export's day sheet shows the same Day1 total of 350 as the first
                // export.
                Assert.Equal("350,00", Cells(book.GetSheet("Dag per Dag"), 1)[1]);
            }
        }

        [Fact]
        public void SalesStatisticsAsXlsGivesItsSampleSheet()
        {
            using (var api = Api.SignedIn())
            {
                // Takes no filter; the answer is a workbook served directly as
                // application/vnd.ms-excel.
                var r = api.Get("SalesStatisticsAsXls");
                Assert.Equal(HttpStatusCode.OK, r.StatusCode);
                Assert.Equal("application/vnd.ms-excel", r.Content.Headers.ContentType.MediaType);
                var sheet = new HSSFWorkbook(r.Content.ReadAsStreamAsync().Result).GetSheet("Försäljning");
                // LastRowNum is zero-based, so the sheet has six rows: a header and five data
                // rows.
                Assert.Equal(5, sheet.LastRowNum);
                Assert.Equal("Artikelnummer", Cells(sheet, 0)[0]);
                Assert.Equal(615, sheet.GetRow(5).GetCell(0).NumericCellValue);
            }
        }

        [Fact]
        public void ShelfWarmerListsTheStoresSlowMovers()
        {
            using (var api = Api.SignedIn())
            {
                // Sales date and delivery date are one day after Day2, and B's item has not sold
                // since then.
                var since = _s.Day2.AddDays(1);
                var r = api.Post("Reports/GenerateShelfWarmer", new { SalesDate = since, DeliveryDate = since, StoreId = _s.B.Store.Id, CurrencyId = CurrencyA });
                Assert.Equal(HttpStatusCode.OK, r.StatusCode);
                var item = Api.Read<JArray>(r).Single();
                Assert.Equal("SKO-1", (string)item["ItemNo"]);
                Assert.Equal("Sko svart", (string)item["Description"]);
                // Stock value in A's currency: 4 x buy price 50 x 0.5 = 100.
                Assert.Equal(4m, (decimal)item["StockCount"]);
                Assert.Equal(100m, (decimal)item["StockValue"]);
                Assert.True((bool)item["ValidExchangeRate"]);
                // The last sale keeps its time, 11:00 on Day2 from receipt 2002.
                Assert.Equal(_s.Day2.AddHours(11), (DateTime)item["LastSaleDate"]);

                // Sold after the sales date: not a slow mover.
                Assert.Empty(Api.Read<JArray>(api.Post("Reports/GenerateShelfWarmer", new { SalesDate = _s.Day1, DeliveryDate = since, StoreId = _s.B.Store.Id, CurrencyId = CurrencyA })));
            }
        }

        [Fact]
        public void SalesPerHourChartsTheHalfHoursWithAnImage()
        {
            // Builds one posted turnover point at a given time.
            object At(DateTime date, decimal turnover) => new { Date = date, Turnover = turnover };
            // Empty current and previous series for the extra periods this test leaves unused.
            var none = new { Statistics = new object[0], PreviousStatistics = new object[0] };
            var post = new
            {
                StoreId = _s.A.Store.Id, RegionId = _s.A.Store.RegionId, Channel = 0,
                DateFrom = _s.Day1, DateTo = _s.Day2, ExtraDateFrom = _s.Day1, ExtraDateTo = _s.Day1,
                Statistics = new[] { At(_s.Day1.AddHours(10), 200), At(_s.Day2.AddHours(10.5), 100), At(_s.Day1.AddHours(10.25), 7) },
                Extra02 = new { Statistics = new[] { At(_s.Day1.AddHours(12), 50) }, PreviousStatistics = new[] { At(_s.Day1.AddHours(12), 40) } },
                Extra03 = none, Extra04 = none, DateFrom_01_string = "Butik A"
            };
            using (var api = Api.SignedIn())
            {
                var r = api.Post("SalesPerHour/Post", post);
                Assert.Equal(HttpStatusCode.OK, r.StatusCode);
                var chart = Api.Read<JObject>(r);
                // 23 labels on the x axis; the extra period's series has the same length.
                Assert.Equal(23, chart["_x"].Count());
                Assert.Equal(23, chart["DateFrom_02"].Count());
                // Series 01 holds the period's half hours, series 02 the extra period's (Day1 only);
                // 10:15 is no half hour.
                Assert.Equal(new[] { "10:00 200", "10:30 100" }, chart["Series_01"].Select(p => ((DateTime)p["Key"]).ToString("HH:mm") + " " + (decimal)p["Value"]));
                Assert.Equal(new[] { "10:00 200" }, chart["Series_02"].Select(p => ((DateTime)p["Key"]).ToString("HH:mm") + " " + (decimal)p["Value"]));
                // Rows_02 holds the extra period's turnover and Rows_02_two its previous values,
                // 50 and 40 as posted.
                Assert.Equal(new[] { 50m }, chart["Rows_02"].Select(v => (decimal)v));
                Assert.Equal(new[] { 40m }, chart["Rows_02_two"].Select(v => (decimal)v));
                Assert.Equal("B1", (string)chart["Store"]);
                Assert.Equal("SEK", (string)chart["Currency"]);
                // LocationString_01 echoes the posted DateFrom_01_string.
                Assert.Equal("Butik A", (string)chart["LocationString_01"]);

                using (var web = new HttpClient())
                {
                    // The answer's Path and Date together locate a rendered image under the web
                    // root.
                    var image = web.GetAsync(new Uri(new Uri(Api.WebDir), (string)chart["Path"] + (string)chart["Date"])).Result;
                    Assert.Equal(HttpStatusCode.OK, image.StatusCode);
                    var png = image.Content.ReadAsByteArrayAsync().Result;
                    // A PNG file starts with byte 0x89 followed by the letters PNG.
                    Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
                    // Bytes 16 to 19 hold the big-endian image width in the PNG header chunk, so
                    // the chart must be 900 pixels wide.
                    Assert.Equal(900, png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19]);
                }
            }
        }

        /// <summary>Signs a head-office user in and returns the Forms cookie's value (the token).</summary>
        private static string Token(string user)
        {
            // Cookies are off so the Set-Cookie header stays readable on the response and is not
            // absorbed by a cookie container.
            using (var web = new HttpClient(new HttpClientHandler { UseCookies = false }))
            {
                var r = web.GetAsync(Api.WebDir + "login/?username=" + user + "&password=secret").Result;
                Assert.Equal(HttpStatusCode.OK, r.StatusCode);
                var cookie = r.Headers.GetValues("Set-Cookie").First(c => c.StartsWith(".ASPXAUTH="));
                // The token is everything after .ASPXAUTH= up to the first semicolon.
                return cookie.Substring(".ASPXAUTH=".Length).Split(';')[0];
            }
        }

        [Fact]
        public void DetailedStatisticsPerReceiptForTheTokensUser()
        {
            // A new user with password secret; the update below gives it currency A and both
            // stores, so the token's user sees A and B.
            string name = "stat" + Api.Unique;
            int user = Api.CreateUser(name, "secret", 100);
            using (var client = UserTests.SignedInClient())
                Assert.Equal(HttpStatusCode.OK, UserTests.Put(client, UserTests.PutBody(user, name, "secret", CurrencyA, new[] { 100 }, new[] { _s.A.Store.Id, _s.B.Store.Id })));
            // The token is escaped because it travels in the query string.
            string token = Uri.EscapeDataString(Token(name));
            string period = "from=" + _s.Day1.ToString("yyyy-MM-dd") + "&to=" + _s.Day2.ToString("yyyy-MM-dd");

            // There is no SignedIn call here; the user is named only by the token parameter.
            using (var api = new Api())
            {
                // The user's stores: net x quantity 400 + 100 + 900 + 100, less buy prices 380.
                var group = Api.Read<JArray>(api.Get("DetailedStatistics/Fetch?" + period + "&token=" + token)).Single();
                // The 380 is the buy prices 2 x 60 + 1 x 60 + 3 x 50 + 1 x 50, so the margin is
                // 1500 - 380 = 1120.
                Assert.Equal(1500m, (decimal)group["SalesTurnover"]);
                Assert.Equal(1120m, (decimal)group["SalesMargin"]);
                Assert.Equal(new[] { 1001, 1002, 2001, 2002 }, group["Rows"].Select(x => (int)x["RecieptId"]));
                var first = group["Rows"][0];
                // Receipt 1001 is first: 2 items, no refund, 200 x 2 = 400.
                Assert.Equal(new[] { 2m, 0m, 400m }, new[] { (decimal)first["Amount"], (decimal)first["Refund"], (decimal)first["SalesTurnover"] });
                Assert.Equal(_s.A.Store.Id, (int)first["StoreId"]);
                Assert.Equal(_s.Day1.AddHours(10), (DateTime)first["Date"]);

                // One store.
                foreach (var action in new[] { "FetchCashierDetails", "FetchDetailsHK", "FetchCashierDetailsRentato" })
                {
                    // Each action gives only store B's receipts: 300 x 3 + 100 x 1 = 1000.
                    group = Api.Read<JArray>(api.Get("DetailedStatistics/" + action + "?" + period + "&store=" + _s.B.Store.Id + "&token=" + token)).Single();
                    Assert.Equal(new[] { 2001, 2002 }, group["Rows"].Select(x => (int)x["RecieptId"]));
                    Assert.Equal(1000m, (decimal)group["SalesTurnover"]);
                    Assert.Equal(new[] { 3m, 1m }, group["Rows"].Select(x => (decimal)x["Amount"]));
                }
                // This action is a POST with no body and gives the same 1000.
                group = Api.Read<JArray>(api.Post("DetailedStatistics/FetchDetailsRentato?" + period + "&store=" + _s.B.Store.Id + "&token=" + token, null)).Single();
                Assert.Equal(1000m, (decimal)group["SalesTurnover"]);

                // A store that is not the user's.
                int other = TestStore.Create().Id;
                // A store outside the user's rights is refused with 403 by all three GET actions.
                foreach (var action in new[] { "FetchCashierDetails", "FetchCashierDetailsRentato", "FetchDetailsHK" })
                    Assert.Equal(HttpStatusCode.Forbidden, api.Get("DetailedStatistics/" + action + "?" + period + "&store=" + other + "&token=" + token).StatusCode);

                // A token that is no signed-in user's.
                Assert.Equal(HttpStatusCode.InternalServerError, api.Get("DetailedStatistics/Fetch?" + period + "&token=ABCDEF").StatusCode);
            }
        }
    }
}
