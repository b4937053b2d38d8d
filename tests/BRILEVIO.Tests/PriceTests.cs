/*
 * Exercises the head-office price endpoints: temporary prices, discount groups, campaigns,
 * exchange rates, budget rows and budget highlighting. PriceData builds the chain department and
 * chain items that several tests need, and Fetch reads a list endpoint after asserting 200. Each
 * test creates what it needs with names or numbers made unique by Api.Unique, drives the endpoints
 * and checks the results in the returned JSON or directly in the database. Most tests end by
 * showing that an unknown id gives 404.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRILEVIO.Tests
{
    /// <summary>
    /// A chain department, named in a region, made directly in FENNENOR (no action makes one), and
    /// chain items in it through ChainItems/Post.
    /// </summary>
    internal static class PriceData
    {
        /// <summary>
        /// Inserts the department row and reads its new id with scope_identity, then adds its name
        /// in the same region. The second query ends with SELECT 0 so Scalar has a value to read.
        /// </summary>
        public static int ChainDepartment(int region, string name)
        {
            int id = Api.Scalar("INSERT INTO varugrupperregion (regionid, moms) VALUES (@r, 1); SELECT CAST(scope_identity() AS int)", "@r", region).Value;
            Api.Scalar("INSERT INTO BenamningVarugrupperRegion (VarugruppRegionId, RegionId, Benamning) VALUES (@v, @r, @n); SELECT 0", "@v", id, "@r", region, "@n", name);
            return id;
        }

        /// <summary>
        /// Posts one new chain item (Id -1) with no descriptions or prices, then finds its id by
        /// item number, so callers must pass a unique number. The post's status is not checked;
        /// .Value throws if no row was made.
        /// </summary>
        public static int ChainItem(Api api, int department, string itemNumber)
        {
            api.Post("ChainItems/Post", new[] { new { Id = -1, ItemNumber = itemNumber, ChainDepartment = new { Id = department }, Unit = new { Id = 1 }, ChainItemDescriptions = new object[0], ChainItemPrices = new object[0] } });
            return Api.Scalar("SELECT id FROM artiklarregion WHERE artikelnr = @a", "@a", itemNumber).Value;
        }
    }

    public class PriceTests
    {
        /// <summary>
        /// Asserts 200 before deserialising, so a failed request fails the test here and not during
        /// parsing.
        /// </summary>
        private static List<JObject> Fetch(Api api, string resource)
        {
            var response = api.Get(resource);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return Api.Read<List<JObject>>(response);
        }

        [Fact]
        public void TemporaryPricesAreSetFetchedByAStoreCheckedInAndRemoved()
        {
            var a = TestStore.Create();
            int store1 = a.Id, store2 = TestStore.Create().Id;
            string itemNumber = "TP" + Api.Unique;
            using (var api = Api.SignedIn())
            {
                int item = PriceData.ChainItem(api, PriceData.ChainDepartment(a.RegionId, "Cyklar"), itemNumber);
                // TimeTo is sent empty and comes back as null. Only Monday and Saturday are set,
                // so Sunday comes back false.
                var set = api.Post("TemporaryPrice", new
                {
                    Id = 0, ChainItem = new { Id = item }, DateFrom = new DateTime(2030, 1, 1), DateTo = new DateTime(2030, 1, 31),
                    TimeFrom = "08:30", TimeTo = "", Price = 99.5m, Text = "Kampanj", Monday = true, Saturday = true,
                    TemporaryPriceStores = new[] { new { StoreId = store1 }, new { StoreId = store2 } }
                });
                Assert.Equal(HttpStatusCode.OK, set.StatusCode);
                // The price is looked up by its chain item, which this test made, so only one row
                // matches.
                int id = Api.Scalar("SELECT id FROM tillfalligtpris WHERE artiklarregionid = @a", "@a", item).Value;

                // The till fetches its store's prices that it has not fetched yet.
                var price = Fetch(api, "TemporaryPrice/GetByStoreId?storeId=" + store1).Single(p => (int)p["Id"] == id);
                Assert.Equal(itemNumber, (string)price["ChainItem"]["ItemNumber"]);
                Assert.Equal(99.5m, (decimal)price["Price"]);
                Assert.Equal(TimeSpan.Parse("08:30"), TimeSpan.Parse((string)price["TimeFrom"]));
                Assert.Null((string)price["TimeTo"]);
                Assert.True((bool)price["Monday"] && (bool)price["Saturday"] && !(bool)price["Sunday"]);
                Assert.False((bool)price["Removed"]);
                // The stores come back in any order, so they are sorted before being compared with
                // the two that were sent.
                Assert.Equal(new[] { store1, store2 }, price["TemporaryPriceStores"].Select(s => (int)s["StoreId"]).OrderBy(s => s));

                // It checks in with its own id for the price, as HKService does.
                Assert.Equal(HttpStatusCode.OK, api.Get($"TemporaryPrice/CheckIn?id={id}&storeId={store1}&wellavexId=4711").StatusCode);
                // Check-in sets hamtad and saves 4711 on store1's link only. After that, store1
                // stops getting the price, while store2, which has not checked in, still gets it.
                Assert.Equal(4711, Api.Scalar("SELECT wellavexid FROM tillfalligtpris_butikregister WHERE tillfalligtprisid = @p AND butikregisterid = @s AND hamtad IS NOT NULL", "@p", id, "@s", store1));
                Assert.DoesNotContain(Fetch(api, "TemporaryPrice/GetByStoreId?storeId=" + store1), p => (int)p["Id"] == id);
                Assert.Contains(Fetch(api, "TemporaryPrice/GetByStoreId?storeId=" + store2), p => (int)p["Id"] == id);
                // A store id 100000 past store1 has no link to this price, so check-in answers
                // 404.
                Assert.Equal(HttpStatusCode.NotFound, api.Get($"TemporaryPrice/CheckIn?id={id}&storeId={store1 + 100000}&wellavexId=1").StatusCode);

                // Removed: both stores get it as removed, the one that had checked it in too.
                Assert.Equal(HttpStatusCode.OK, api.Delete("TemporaryPrice/" + id).StatusCode);
                Assert.True((bool)Fetch(api, "TemporaryPrice/GetByStoreId?storeId=" + store1).Single(p => (int)p["Id"] == id)["Removed"]);
                Assert.True((bool)Fetch(api, "TemporaryPrice/GetByStoreId?storeId=" + store2).Single(p => (int)p["Id"] == id)["Removed"]);
                // An id 1000000 past the price matches no row, so the delete answers 404.
                Assert.Equal(HttpStatusCode.NotFound, api.Delete("TemporaryPrice/" + (id + 1000000)).StatusCode);
            }
        }

        [Fact]
        public void ADiscountGroupSavedAgainForAnotherStoreMovesToIt()
        {
            var a = TestStore.Create();
            int store = a.Id, other = TestStore.Create().Id;
            string name = "Tio procent " + Api.Unique;
            using (var api = Api.SignedIn())
            {
                int item = PriceData.ChainItem(api, PriceData.ChainDepartment(a.RegionId, "Hjälmar"), "DG" + Api.Unique);
                // Builds the same group for a given id and store. Id 0 creates it and answers 201;
                // the saved id updates it and answers 200, and the store sent replaces the old
                // one.
                Func<int, int, object> group = (id, storeId) => new
                {
                    Id = id, Name = name, AmountFrom = 1, Discount = 10m, PercentDiscount = true, ValidFrom = new DateTime(2030, 1, 1),
                    ChainItemIds = new[] { item }, StoreIds = new[] { storeId }
                };
                Assert.Equal(HttpStatusCode.Created, api.Post("DiscountGroups", group(0, store)).StatusCode);
                int saved = Api.Scalar("SELECT id FROM rabattgrupper WHERE benamning = @n", "@n", name).Value;
                // The group is read back through the store's own list, and its PercentDiscount
                // flag must be true.
                Assert.True((bool)Fetch(api, "DiscountGroups/GetForStore/?storeId=" + store).Single(g => (int)g["Id"] == saved)["PercentDiscount"]);

                Assert.Equal(HttpStatusCode.OK, api.Post("DiscountGroups", group(saved, other)).StatusCode);
                Assert.DoesNotContain(Fetch(api, "DiscountGroups/GetForStore/?storeId=" + store), g => (int)g["Id"] == saved);
                Assert.Contains(Fetch(api, "DiscountGroups/GetForStore/?storeId=" + other), g => (int)g["Id"] == saved);
                // The old store no longer has the group, so confirming it there gives 404. storeId
                // 0 names no store and also gives 404.
                Assert.Equal(HttpStatusCode.NotFound, api.Get($"DiscountGroups/ConfirmGot/?id={saved}&storeId={store}").StatusCode);
                Assert.Equal(HttpStatusCode.NotFound, api.Get("DiscountGroups/GetForStore/?storeId=0").StatusCode);
            }
        }

        [Fact]
        public void CampaignsOverChainItemsAreSavedAndDeleted()
        {
            int department = PriceData.ChainDepartment(TestStore.Create().RegionId, "Lampor");
            string name = "Vårkampanj " + Api.Unique;
            using (var api = Api.SignedIn())
            {
                int item1 = PriceData.ChainItem(api, department, "K" + Api.Unique), item2 = PriceData.ChainItem(api, department, "K" + Api.Unique);
                // Both items are linked on create. The update sends only item2, so the link to
                // item1 is dropped and Scalar reads the single remaining link.
                Assert.Equal(HttpStatusCode.Created, api.Post("Promotion", new { Name = name, DateFrom = new DateTime(2030, 3, 1), DateTo = new DateTime(2030, 3, 31), ChainItemIds = new[] { item1, item2 } }).StatusCode);
                int id = Api.Scalar("SELECT id FROM kampanjer WHERE namn = @n", "@n", name).Value;
                Assert.Equal(2, Api.Scalar("SELECT COUNT(*) FROM artiklarregion_kampanjer WHERE kampanjerid = @k", "@k", id));

                Assert.Equal(HttpStatusCode.OK, api.Post("Promotion", new { Id = id, Name = name + " b", DateFrom = new DateTime(2030, 3, 1), DateTo = new DateTime(2030, 4, 30), ChainItemIds = new[] { item2 } }).StatusCode);
                Assert.Equal(item2, Api.Scalar("SELECT artiklarregionid FROM artiklarregion_kampanjer WHERE kampanjerid = @k", "@k", id));
                // The update also renamed the campaign and moved its end date; both are checked on
                // the stored row.
                Assert.Equal(1, Api.Scalar("SELECT COUNT(*) FROM kampanjer WHERE id = @k AND namn = @n AND datumtill = '2030-04-30'", "@k", id, "@n", name + " b"));

                // Unlike a price-file template, a deleted campaign loses its row, so deleting the
                // same id again answers 404.
                Assert.Equal(HttpStatusCode.OK, api.Delete("Promotion/" + id).StatusCode);
                Assert.Null(Api.Scalar("SELECT id FROM kampanjer WHERE id = @k", "@k", id));
                Assert.Equal(HttpStatusCode.NotFound, api.Delete("Promotion/" + id).StatusCode);
            }
        }

        [Fact]
        public void ExchangeRatesAreSavedAndDeleted()
        {
            int currency = TestStore.Currency();
            using (var api = Api.SignedIn())
            {
                // The rate is saved for the currency from TestStore.Currency, and the new row is
                // found by that currency and its rate of 10.25.
                Assert.Equal(HttpStatusCode.Created, api.Post("ExchangeRate", new { Currency = new { Id = currency }, DateFrom = new DateTime(2030, 1, 1), DateTo = new DateTime(2030, 12, 31), Rate = 10.25m }).StatusCode);
                int id = Api.Scalar("SELECT id FROM valutakurser WHERE valutorid = @v AND kurs = 10.25", "@v", currency).Value;

                Assert.Equal(HttpStatusCode.OK, api.Post("ExchangeRate", new { Id = id, Currency = new { Id = currency }, DateFrom = new DateTime(2030, 1, 1), DateTo = new DateTime(2030, 6, 30), Rate = 11.5m }).StatusCode);
                Assert.Equal(1, Api.Scalar("SELECT COUNT(*) FROM valutakurser WHERE id = @i AND kurs = 11.5 AND datumtill = '2030-06-30'", "@i", id));
                // Posting with an id that matches no row is refused with 404 rather than saved as
                // a new rate.
                Assert.Equal(HttpStatusCode.NotFound, api.Post("ExchangeRate", new { Id = id + 1000000, Currency = new { Id = currency }, DateFrom = new DateTime(2030, 1, 1), DateTo = new DateTime(2030, 6, 30), Rate = 1m }).StatusCode);

                Assert.Equal(HttpStatusCode.OK, api.Delete("ExchangeRate/" + id).StatusCode);
                Assert.Null(Api.Scalar("SELECT id FROM valutakurser WHERE id = @i", "@i", id));
                Assert.Equal(HttpStatusCode.NotFound, api.Delete("ExchangeRate/" + id).StatusCode);
            }
        }

        [Fact]
        public void BudgetRowsAreDeleted()
        {
            int store = TestStore.Create().Id;
            // The budget and one month row are inserted directly. The month insert ends with
            // SELECT 0 so Scalar has a value.
            int id = Api.Scalar("INSERT INTO budget (artal, total, butiksid, procent) VALUES (2030, 100000, @s, 0); SELECT CAST(scope_identity() AS int)", "@s", store).Value;
            Api.Scalar("INSERT INTO budgetmanad (budgetid, month, value) VALUES (@b, 1, 8000); SELECT 0", "@b", id);
            using (var api = Api.SignedIn())
            {
                // Its monthly rows go with it.
                Assert.Equal(HttpStatusCode.OK, api.Delete("Budget/" + id).StatusCode);
                Assert.Null(Api.Scalar("SELECT CAST(id AS int) FROM budget WHERE id = @i", "@i", id));
                Assert.Equal(0, Api.Scalar("SELECT COUNT(*) FROM budgetmanad WHERE budgetid = @i", "@i", id));
                // The row is gone, so deleting it a second time answers 404.
                Assert.Equal(HttpStatusCode.NotFound, api.Delete("Budget/" + id).StatusCode);
            }
        }

        [Fact]
        public void BudgetHighlightingIsReadAndWritten()
        {
            // An unsigned client reaches both settings actions.
            using (var api = new Api())
            {
                // Reading stores the defaults (120, 90, 50) for thresholds that are not set yet.
                Assert.Equal(HttpStatusCode.OK, api.Get("Settings/GetBudgetHighlighting").StatusCode);
                // The highlight3 key exists after the read, whether this run stored it or an
                // earlier one did.
                Assert.Equal(1, Api.Scalar("SELECT COUNT(*) FROM installningarhk WHERE nyckel = 'highlight3'"));

                // Values of this run, so that an earlier run's do not pass for them.
                int h = 100 + Api.Unique % 900;
                Assert.Equal(HttpStatusCode.OK, api.Post("Settings/AddBudgetHighlighting", new { Highlight1 = h, Highlight2 = h / 2m, Highlight3 = 40 }).StatusCode);
                var read = Api.Read<JObject>(api.Get("Settings/GetBudgetHighlighting"));
                // All three are read back as decimals; Highlight3 is sent as 40 and compared as
                // 40m.
                Assert.Equal(new[] { h, h / 2m, 40m }, new[] { (decimal)read["Highlight1"], (decimal)read["Highlight2"], (decimal)read["Highlight3"] });
            }
        }
    }
}
