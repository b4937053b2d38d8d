/*
 * Checks the jobs that copy the till's master data to head office: departments, items, missing
 * items, customers, suppliers and cashiers. Each test seeds the till through PosData, runs one job
 * (or one step of SyncItemsAndDepartments) through till.Sync, and compares head office's rows. The
 * partial-sync tests backdate the till's change rows, set the sync marks five minutes back, and
 * overwrite a column of head office's copies with "HK". A row that is sent again loses that mark,
 * so the test can tell which rows went.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace HKService.Tests
{
    /// <summary>
    /// The jobs that copy the till's master data to head office: departments and items (full and
    /// partial), missing items, customers, suppliers and cashiers.
    /// </summary>
    [Collection("till")]
    public class MasterDataJobTests
    {
        /// <summary>
        /// Reads the varukod of every head-office item whose department belongs to this store,
        /// sorted ascending, so results can be compared with an exact array.
        /// </summary>
        private static List<int> HkItemIds(int storeId) =>
            Pos.HkRows("SELECT a.varukod FROM artiklarbutik a JOIN varugrupperbutik v ON a.varugrupp = v.id WHERE v.kundid = @s", "@s", storeId)
                .Select(r => Convert.ToInt32(r["varukod"])).OrderBy(x => x).ToList();

        [Fact]
        public void DepartmentsAndItemsGoFirstInFullThenTheChangedOnes()
        {
            Till.ClearTill();
            var till = Till.Create();
            int u = Pos.Unique;
            PosData.Department(10, "Frukt");
            PosData.Department(20, "Bröd", "12");
            PosData.Supplier(5, "L5", "Grossisten");
            PosData.Item(1001, "A-" + u, "Äpple", 10, 5, 4m, 9.5m, 12);
            PosData.Item(1002, "B-" + u, "Limpa", 20, -1, 10m, 25m, 3);
            // Stock history for item 1001 dated today. The second run's stock-history mark is set
            // to the same day.
            PosData.StockHistory(1, 1001, 10, 4m, DateTime.Today);

            // First start: every department, every item.
            till.Sync("SyncItemsAndDepartments", "StartSyncing");

            Func<Dictionary<int, string>> groups = () => Pos.HkRows("SELECT gruppid, konto FROM varugrupperbutik WHERE kundid = @s", "@s", till.StoreId)
                .ToDictionary(g => Convert.ToInt32(g["gruppid"]), g => (string)g["konto"]);
            // Besides 10 and 20, head office holds a department -1, which the test did not add.
            Assert.Equal(new[] { -1, 10, 20 }, groups().Keys.OrderBy(g => g));
            Assert.Equal(new[] { 1001, 1002 }, HkItemIds(till.StoreId));
            // After the first run FistStart is false, so the second run below takes the path for
            // later runs.
            Assert.False(till.Cs.FistStart);
            Assert.True((DateTime.UtcNow - till.Cs.LastFullDepartmentSync).TotalMinutes < 5);

            // Within the hour only changed departments go, and after the first start only items
            // changed in the till or with new stock history.
            // What the till noted so far happened yesterday.
            Pos.Till("UPDATE konfektyr_andrad SET datum_andrad = DATEADD(day, -1, GETDATE())");
            // Backdating the noted changes by a day puts them before the five-minute marks set
            // below. Only changes made after this line are newer than the marks.
            Pos.Till("UPDATE vargrupp_andrad SET datum_andrad = DATEADD(day, -1, GETDATE())");
            Pos.Till("UPDATE vargrupp SET Text = 'Frukt och grönt' WHERE GruppID = 10");
            PosData.Department(30, "Mejeri");
            PosData.Item(1003, "C-" + u, "Mjölk", 30, -1, 8m, 14m);
            // Marks five minutes back: within the hour for departments, and after the first start
            // for items. The stock-history mark is today's midnight, the same date as 1001's
            // history row.
            till.Cs.LastPartialDepartmentSync = DateTime.Now.AddMinutes(-5);
            till.Cs.LastPartialItemSync = DateTime.Now.AddMinutes(-5);
            till.Cs.LastStockHistorySync = DateTime.Today;
            // Head office's copies are marked, to see which departments and items are sent again.
            Pos.Hk("UPDATE artiklarbutik SET katalognr = 'HK' WHERE varugrupp IN (SELECT id FROM varugrupperbutik WHERE kundid = @s); " +
                   "UPDATE varugrupperbutik SET konto = 'HK' WHERE kundid = @s; SELECT 0", "@s", till.StoreId);
            till.Sync("SyncItemsAndDepartments", "StartSyncing");

            // 10 was renamed and 30 is new; 20, unchanged, is not sent again.
            var after = groups();
            Assert.Equal(new[] { -1, 10, 20, 30 }, after.Keys.OrderBy(g => g));
            // Resent departments 10 and 30 get konto "3011" from the till, while 20 keeps the "HK"
            // mark.
            Assert.Equal(new[] { "3011", "HK", "3011" }, new[] { after[10], after[20], after[30] });
            Assert.Equal(new[] { 1001, 1002, 1003 }, HkItemIds(till.StoreId));
            // 1001 has stock history since then and 1003 is new; 1002, unchanged, is not sent again.
            var catalog = Pos.HkRows("SELECT a.varukod, a.katalognr FROM artiklarbutik a JOIN varugrupperbutik v ON a.varugrupp = v.id WHERE v.kundid = @s", "@s", till.StoreId)
                .ToDictionary(r => Convert.ToInt32(r["varukod"]), r => (string)r["katalognr"]);
            // 1001 and 1003 carry the till's "K-1" again, while 1002 still shows "HK".
            Assert.Equal("K-1", catalog[1001]);
            Assert.Equal("HK", catalog[1002]);
            Assert.Equal("K-1", catalog[1003]);

            // The settings' marks are saved at head office.
            Assert.True((DateTime.UtcNow - till.Settings().LastPartialItemSync).TotalMinutes < 5);
        }

        [Fact]
        public void ItemsHeadOfficeLacksAreSent()
        {
            Till.ClearTill();
            var till = Till.Create();
            int u = Pos.Unique;
            PosData.Department(10, "Frukt");
            PosData.Item(2001, "A-" + u, "Päron", 10, -1, 4m, 9m);
            PosData.Item(2002, "B-" + u, "Plommon", 10, -1, 5m, 11m);
            // The departments step alone sends no items, as the empty result shows.
            till.Sync("SyncItemsAndDepartments", "SyncDepartments");
            Assert.Empty(HkItemIds(till.StoreId));

            // The missing-items step sends both items head office lacks.
            till.Sync("SyncItemsAndDepartments", "SyncMissingItems");
            Assert.Equal(new[] { 2001, 2002 }, HkItemIds(till.StoreId));
        }

        [Fact]
        public void CustomersGoInFullEveryTwoWeeksAndOtherwiseTheChangedOnes()
        {
            Till.ClearTill();
            var till = Till.Create();
            int u = Pos.Unique;
            PosData.Customer(1, "K1-" + u, "Eva", "Ek");
            PosData.Customer(2, "K2-" + u, "Per", "Al");
            // Clearing the change list means the first run's result rests on the full sync alone.
            Pos.Till("DELETE FROM kundregister_andrad");

            till.Sync("SyncCustomers");
            var customers = Pos.HkRows("SELECT kundnr, Fornamn FROM kundregister WHERE butiksid = @s ORDER BY kundnr", "@s", till.StoreId);
            Assert.Equal(new[] { "K1-" + u, "K2-" + u }, customers.Select(c => (string)c["kundnr"]));
            Assert.True((DateTime.UtcNow - till.Cs.LastFullCustomerSync).TotalMinutes < 5);

            // Two weeks have not passed: only customers the till noted as changed are sent.
            PosData.Customer(3, "K3-" + u, "Ida", "Berg");
            PosData.Customer(4, "K4-" + u, "Ola", "Sten");
            // Customer 4 is dropped from the change list and customer 3 stays on it. The result
            // below contains only K3 among the new customers.
            Pos.Till("DELETE FROM kundregister_andrad WHERE lopnrkund = 4");
            till.Cs.LastPartialCustomerSync = DateTime.Now.AddMinutes(-5);
            till.Sync("SyncCustomers");
            customers = Pos.HkRows("SELECT kundnr FROM kundregister WHERE butiksid = @s ORDER BY kundnr", "@s", till.StoreId);
            Assert.Equal(new[] { "K1-" + u, "K2-" + u, "K3-" + u }, customers.Select(c => (string)c["kundnr"]));
        }

        [Fact]
        public void SuppliersGoInFullEveryTwoWeeksAndOtherwiseTheChangedOnes()
        {
            Till.ClearTill();
            var till = Till.Create();
            int u = Pos.Unique;
            PosData.Supplier(1, "L1", "Lev Ett " + u);
            PosData.Supplier(2, "L2", "Lev Två " + u, "Euro");

            till.Sync("SyncSuppliers");
            var suppliers = Pos.HkRows("SELECT wellavexlopnr, namn FROM leverantorerbutik WHERE butiksid = @s ORDER BY wellavexlopnr", "@s", till.StoreId);
            Assert.Equal(new[] { 1, 2 }, suppliers.Select(s => Convert.ToInt32(s["wellavexlopnr"])));
            Assert.Equal("Lev Två " + u, suppliers[1]["namn"]);
            Assert.True((DateTime.UtcNow - till.Cs.LastFullSupplierSync).TotalMinutes < 5);

            // Two weeks have not passed: only suppliers the till noted as changed since are sent
            // (what it noted so far happened yesterday; head office's copy of the unchanged one is
            // marked to see that).
            Pos.Till("UPDATE levreg_andrad SET datum_andrad = DATEADD(day, -1, GETDATE())");
            // Marks supplier 2's head-office name as "HK" so it can be seen whether supplier 2 is
            // sent again.
            Pos.Hk("UPDATE leverantorerbutik SET namn = 'HK' WHERE butiksid = @s AND wellavexlopnr = 2; SELECT 0", "@s", till.StoreId);
            PosData.Supplier(3, "L3", "Lev Tre " + u);
            Pos.Till("UPDATE levreg SET Namn = @n WHERE LopNr = 1", "@n", "Lev Ett Ny " + u);
            till.Cs.LastPartialSupplierSync = DateTime.Now.AddMinutes(-5);
            till.Sync("SyncSuppliers");
            suppliers = Pos.HkRows("SELECT wellavexlopnr, namn FROM leverantorerbutik WHERE butiksid = @s ORDER BY wellavexlopnr", "@s", till.StoreId);
            Assert.Equal(new[] { 1, 2, 3 }, suppliers.Select(s => Convert.ToInt32(s["wellavexlopnr"])));
            // Supplier 1 was renamed and 3 is new, so both were sent. Supplier 2 still shows "HK".
            Assert.Equal(new[] { "Lev Ett Ny " + u, "HK", "Lev Tre " + u }, suppliers.Select(x => (string)x["namn"]));

            // A page that head office refuses (here its store is unknown there) keeps the marker,
            // so the next sync sends those suppliers again.
            PosData.Supplier(4, "L4", "Lev Fyra " + u);
            var mark = DateTime.Now.AddMinutes(-5);
            till.Cs.LastPartialSupplierSync = mark;
            // An id of -1 makes head office refuse the page. The mark stays at its old value, and
            // with the id restored the next run sends supplier 4.
            till.Store.Id = -1;
            till.Sync("SyncSuppliers");
            till.Store.Id = till.StoreId;
            Assert.Equal(mark, till.Cs.LastPartialSupplierSync);
            till.Sync("SyncSuppliers");
            Assert.Equal(1, Pos.Hk("SELECT COUNT(*) FROM leverantorerbutik WHERE butiksid = @s AND wellavexlopnr = 4", "@s", till.StoreId));
        }

        [Fact]
        public void ManyRowsGoInPagesOfAHundred()
        {
            Till.ClearTill();
            var till = Till.Create();
            int u = Pos.Unique;
            // 130 customers fill one page of 100 and a second page of 30. The count below shows
            // that both pages arrived.
            for (int i = 1; i <= 130; i++)
                PosData.Customer(i, "P" + i + "-" + u, "Kund", i.ToString());
            till.Sync("SyncCustomers");
            Assert.Equal(130, Pos.Hk("SELECT COUNT(*) FROM kundregister WHERE butiksid = @s", "@s", till.StoreId));
        }

        [Fact]
        public void CashiersGoToHeadOffice()
        {
            Till.ClearTill();
            var till = Till.Create();
            PosData.User(11, "anna", "Anna Andersson", "AA");
            PosData.User(12, "bo", "Bo Berg", "BB");

            till.Sync("SyncUsers");
            var users = Pos.HkRows("SELECT pckassaid, namn, signatur, kort, anvandarnamn FROM anvandare WHERE butikregisterid = @s ORDER BY pckassaid", "@s", till.StoreId);
            // Head office also holds pckassaid 1, besides the two users added here.
            Assert.Equal(new[] { 1, 11, 12 }, users.Select(x => Convert.ToInt32(x["pckassaid"])));
            Assert.Equal("Anna Andersson", users[1]["namn"]);
            Assert.Equal("AA", users[1]["signatur"]);
            // kort is "KORT" followed by the user id, for example KORT11 for user 11.
            Assert.Equal("KORT11", users[1]["kort"]);
        }
    }
}
