/*
 * Posts store master data shaped like the till's to head office through its REST endpoints, then
 * checks what is stored and read back. TillData builds anonymous objects for departments and items
 * and looks up department ids and response texts. The tests create fresh stores with
 * TestStore.Create, so their rows do not clash with other tests. Each test posts, reads through
 * the list and single-row routes or queries the database with Api.Scalar, then posts again to see
 * a repeated key update instead of add. The post answers report ignored, updated, created or
 * overwritten counts, which are matched as text.
 */
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRILEVIO.Tests
{
    /// <summary>
    /// Store master data the way HKService posts it from the till (departments, items, customers,
    /// suppliers, cashiers), and the head-office reads of it.
    /// </summary>
    public static class TillData
    {
        /// <summary>A department as ZendeTra's GetDepartment builds it.</summary>
        public static object Department(TestStore store, int groupId, string name) => new
        {
            StoreId = store.Id, GroupId = groupId, Account = "3001", IncomeAccount = "3002", SalesAccount = "3003", SpcsAccount = "3004",
            Sales = false, Vmb = false,
            StoreDepartmentNames = new[] { new { Id = -1, LandId = store.LandId, Name = name } },
            StoreDepartmentVats = new[] { new { Id = -1, Vat = new { Id = -1, LandId = 1, VatValue = 1.25m } } }
        };

        /// <summary>An item as ZendeTra's GetItems builds it.</summary>
        public static object Item(TestStore store, int groupId, int varukod, string number, string description, decimal price, int unit, string barcode = null, DateTime? delivered = null, object supplier = null) => new
        {
            Id = varukod, ItemId = varukod, ItemNumber = number, Barcode = barcode ?? "73" + varukod, CatalogNumber = "KAT-" + number,
            Deleted = false, Extra1 = "x1", Extra2 = "", Extra3 = "", Extra4 = "", Extra12 = "",
            StoreDepartment = new { StoreId = store.Id, GroupId = groupId },
            Unit = new { Id = unit, Type = "St" },
            StoreItemPrices = new[] { new { Id = -1, LandId = store.LandId, BuyPrice = price / 2, Sellprice = price } },
            StoreItemDescriptions = new[] { new { Id = -1, LandId = store.LandId, Description = description } },
            StoreItemStorageAmounts = new[] { new { Id = -1, Amount = 5m } },
            Deliveries = new[] { new { Id = -1, WellaVexId = varukod * 10, Date = delivered ?? new DateTime(2024, 3, 1), Amount = 3m, BuyPrice = price / 2, Clerk = "KA" } },
            Supplier = supplier
        };

        /// <summary>
        /// Head office's id of a store's department, found by its till group number. Value throws
        /// if the department has not been posted.
        /// </summary>
        public static int DepartmentId(TestStore store, int groupId) =>
            Api.Scalar("SELECT id FROM varugrupperbutik WHERE kundid = @s AND gruppid = @g", "@s", store.Id, "@g", groupId).Value;

        /// <summary>
        /// Reads a response body synchronously; the post actions put their counts in it.
        /// </summary>
        public static string Text(System.Net.Http.HttpResponseMessage r) => r.Content.ReadAsStringAsync().Result;
    }

    /// <summary>
    /// Every test makes its own stores, so counts per store see only that test's rows.
    /// </summary>
    public class StoreMasterDataTests
    {
        [Fact]
        public void DepartmentsFromTheTillAreStoredReadAndOverwritten()
        {
            var a = TestStore.Create();
            var b = TestStore.Create();
            using (var api = Api.SignedIn())
            {
                // Group 10 exists in both A and B, which shows group numbers are keyed per store.
                var post = api.Post("StoreDepartments/Post", new[]
                {
                    TillData.Department(a, 10, "Frukt"), TillData.Department(a, 20, "Bröd"), TillData.Department(b, 10, "Kläder")
                });
                Assert.Equal(HttpStatusCode.OK, post.StatusCode);
                Assert.Contains("0 overwritten, 3 created", TillData.Text(post));

                var list = Api.Read<JArray>(api.Get("StoreDepartments?storeid=" + a.Id));
                Assert.Equal(new[] { 10, 20 }, list.Select(d => (int)d["GroupId"]).OrderBy(g => g));
                var frukt = list.Single(d => (int)d["GroupId"] == 10);
                Assert.Equal("Frukt", (string)frukt["StoreDepartmentNames"][0]["Name"]);
                // The VAT was posted with id -1; the stored department refers to head office's VAT
                // row instead.
                Assert.Equal(1, (int)frukt["StoreDepartmentVats"][0]["Vat"]["Id"]);
                Assert.Equal("3003", (string)frukt["SalesAccount"]);

                // Single departments are fetched by store and head-office id. B's department asked
                // for under store A gives NotFound, so the id must belong to the given store.
                var one = Api.Read<JObject>(api.Get("StoreDepartments?storeid=" + b.Id + "&departmentid=" + TillData.DepartmentId(b, 10)));
                Assert.Equal("Kläder", (string)one["StoreDepartmentNames"][0]["Name"]);
                Assert.Equal(HttpStatusCode.NotFound, api.Get("StoreDepartments?storeid=" + a.Id + "&departmentid=" + TillData.DepartmentId(b, 10)).StatusCode);

                // The till renames a department and lowers its VAT: the same group is overwritten, not added.
                var renamed = JObject.FromObject(TillData.Department(a, 10, "Frukt och grönt"));
                // Only the VAT value differs from the first post; the department's name changes as
                // well.
                renamed["StoreDepartmentVats"][0]["Vat"]["VatValue"] = 1.12m;
                post = api.Post("StoreDepartments/Post", new[] { renamed });
                Assert.Contains("1 overwritten, 0 created", TillData.Text(post));
                list = Api.Read<JArray>(api.Get("StoreDepartments?storeid=" + a.Id));
                // Still two departments for A, so group 10 was replaced, not added.
                Assert.Equal(2, list.Count);
                Assert.Equal("Frukt och grönt", (string)list.Single(d => (int)d["GroupId"] == 10)["StoreDepartmentNames"][0]["Name"]);
                // The new VAT value gives the department a different VAT row than before.
                Assert.Equal(2, (int)list.Single(d => (int)d["GroupId"] == 10)["StoreDepartmentVats"][0]["Vat"]["Id"]);
            }
        }

        [Fact]
        public void ItemsFromTheTillAreStoredReadByEveryRouteAndUpdated()
        {
            var a = TestStore.Create();
            var b = TestStore.Create();
            // Both stores are in one country: their tills post prices and texts under one land.
            b.LandId = a.LandId;
            // Every item uses unit id 1; n keeps the item numbers unique between runs.
            int unit = 1, n = Api.Unique;
            string first = "A" + n, second = "B" + n;
            using (var api = Api.SignedIn())
            {
                // Items refer to their store department by group, so group 1 must be posted first
                // for both stores.
                api.Post("StoreDepartments/Post", new[] { TillData.Department(a, 1, "Frukt"), TillData.Department(b, 1, "Frukt") });
                // The second item comes with a supplier that is new to head office; store B has an
                // item with the first one's number.
                var post = api.Post("StoreItems/Post", new[]
                {
                    TillData.Item(a, 1, 101, first, "Äpple röda", 20m, unit),
                    TillData.Item(a, 1, 102, second, "Päron", 30m, unit, supplier: new { OldID = 7, StoreID = a.Id, Name = "Grossisten", CurrencyId = a.CurrencyId }),
                    TillData.Item(b, 1, 101, first, "Banan", 15m, unit)
                });
                Assert.Equal(HttpStatusCode.OK, post.StatusCode);
                // All three are new. B's item reuses the first item's number, but it counts as
                // created because it is in another store.
                Assert.Contains("(0 ignored, 0 updated, 3 created)", TillData.Text(post));
                // The new supplier is stored for store A under the till's number 7 (OldID), and
                // the second item refers to that row.
                int? supplier = Api.Scalar("SELECT id FROM leverantorerbutik WHERE butiksid = @s AND wellavexlopnr = 7", "@s", a.Id);
                Assert.NotNull(supplier);
                Assert.Equal(supplier, Api.Scalar("SELECT levid FROM artiklarbutik WHERE artikelnr = @n", "@n", second));

                // A's till item ids, 101 then 102.
                Assert.Equal(new[] { 101, 102 }, Api.Read<int[]>(api.Get("StoreItems/GetItemId/?storeId=" + a.Id)));

                var byNumber = Api.Read<JArray>(api.Get("StoreItems/Get?itemNumber=" + first));
                // The same item number in two stores gives two items.
                Assert.Equal(2, byNumber.Count);
                var item = (JObject)byNumber.Single(i => (int)i["StoreDepartment"]["StoreId"] == a.Id);
                int id = (int)item["Id"];
                Assert.Equal(101, (int)item["ItemId"]);
                Assert.Equal("Äpple röda", (string)item["StoreItemDescriptions"][0]["Description"]);
                // The delivery's till id is the item id times ten: 101 x 10 = 1010.
                Assert.Equal(1010, (int)item["Deliveries"][0]["WellaVexId"]);
                Assert.Equal(5m, (decimal)item["StoreItemStorageAmounts"][0]["Amount"]);

                // Store plus head-office item id gives a single object, with its department's
                // names included.
                var byIds = Api.Read<JObject>(api.Get("StoreItems/Get?customerid=" + a.Id + "&itemid=" + id));
                Assert.Equal("Äpple röda", (string)byIds["StoreItemDescriptions"][0]["Description"]);
                Assert.Equal(20m, (decimal)byIds["StoreItemPrices"][0]["Sellprice"]);
                Assert.Equal("Frukt", (string)byIds["StoreDepartment"]["StoreDepartmentNames"][0]["Name"]);
                Assert.Equal(first, (string)Api.Read<JObject>(api.Get("Test?customerid=" + a.Id + "&itemid=" + id))["ItemNumber"]);

                var byId = Api.Read<JObject>(api.Get("StoreItems/GetById?id=" + id));
                // The default barcode is 73 followed by the item id, giving 73101.
                Assert.Equal("73101", (string)byId["Barcode"]);
                Assert.Equal(5m, (decimal)byId["StoreItemStorageAmounts"][0]["Amount"]);

                var ofStore = Api.Read<JArray>(api.Get("StoreItems/Get?customerid=" + a.Id));
                // customerid alone lists every item of the store.
                Assert.Equal(new[] { first, second }, ofStore.Select(i => (string)i["ItemNumber"]).OrderBy(s => s));
                var ofDepartment = Api.Read<JArray>(api.Get("StoreItems/GetByDepartmentId?customerid=" + b.Id + "&storedepartmentid=" + TillData.DepartmentId(b, 1)));
                Assert.Equal(first, (string)ofDepartment.Single()["ItemNumber"]);
                var ofStoreByNumber = Api.Read<JObject>(api.Get("StoreItems/Get?customerid=" + a.Id + "&itemnumber=" + second));
                Assert.Equal("Päron", (string)ofStoreByNumber["StoreItemDescriptions"][0]["Description"]);

                // The search ignores case: äpple finds Äpple röda, and the hit carries A's stock
                // of 5 and A's name.
                var found = Api.Read<JArray>(api.Post("StoreItems/PostWithFilterGetBySearchString", new { StoreRights = new[] { a.Id, b.Id }, SearchString = "äpple" }));
                Assert.Contains(found, s => (int)s["ID"] == id && (decimal)s["StockBalance"] == 5m && (string)s["StoreName"] == a.Name);

                // Store B's till posts its item again with a new barcode, price and text: B's item is
                // updated, A's item with the same number is not.
                post = api.Post("StoreItems/Post", new[] { TillData.Item(b, 1, 101, first, "Banan gul", 35m, unit, "7399") });
                Assert.Contains("(0 ignored, 1 updated, 0 created)", TillData.Text(post));
                byNumber = Api.Read<JArray>(api.Get("StoreItems/Get?itemNumber=" + first));
                var ofA = byNumber.Single(i => (int)i["StoreDepartment"]["StoreId"] == a.Id);
                var ofB = byNumber.Single(i => (int)i["StoreDepartment"]["StoreId"] == b.Id);
                // Only B's item changed; A's item with the same number keeps its barcode, price
                // and text.
                Assert.Equal(new[] { "73101", "7399" }, new[] { (string)ofA["Barcode"], (string)ofB["Barcode"] });
                Assert.Equal(new[] { 20m, 35m }, new[] { (decimal)ofA["StoreItemPrices"][0]["Sellprice"], (decimal)ofB["StoreItemPrices"][0]["Sellprice"] });
                Assert.Equal(new[] { "Äpple röda", "Banan gul" }, new[] { (string)ofA["StoreItemDescriptions"][0]["Description"], (string)ofB["StoreItemDescriptions"][0]["Description"] });

                // The batch goes on past what it refuses: an item without prices is not stored, and
                // an update to a department that head office lacks fails alone.
                string third = "C" + n, fourth = "D" + n;
                // The till item is sent with an empty price list.
                var noPrices = JObject.FromObject(TillData.Item(a, 1, 103, third, "Kiwi", 10m, unit));
                noPrices["StoreItemPrices"] = new JArray();
                post = api.Post("StoreItems/Post", new object[] { noPrices, TillData.Item(a, 1, 104, fourth, "Melon", 40m, unit) });
                // The item without prices counts as neither ignored, updated nor created; only the
                // melon is created.
                Assert.Contains("(0 ignored, 0 updated, 1 created)", TillData.Text(post));
                Assert.Null(Api.Scalar("SELECT id FROM artiklarbutik WHERE artikelnr = @n", "@n", third));
                // Item 104 now exists and is posted under group 9, which A has no department for,
                // so it counts as ignored. The kiwi after it is still created.
                post = api.Post("StoreItems/Post", new[] { TillData.Item(a, 9, 104, fourth, "Melon", 40m, unit), TillData.Item(a, 1, 103, third, "Kiwi", 10m, unit) });
                Assert.Contains("(1 ignored, 0 updated, 1 created)", TillData.Text(post));
                Assert.NotNull(Api.Scalar("SELECT id FROM artiklarbutik WHERE artikelnr = @n", "@n", third));
            }
        }

        [Fact]
        public void StockIsSetAndReduced()
        {
            var a = TestStore.Create();
            int unit = 1;
            string number = "S" + Api.Unique;
            using (var api = Api.SignedIn())
            {
                api.Post("StoreDepartments/Post", new[] { TillData.Department(a, 1, "Frukt") });
                api.Post("StoreItems/Post", new[] { TillData.Item(a, 1, 7, number, "Citron", 5m, unit) });
                // The id of the item's stock row, which the storage actions take.
                int stock = (int)Api.Read<JArray>(api.Get("StoreItems/Get?itemNumber=" + number))[0]["StoreItemStorageAmounts"][0]["Id"];

                Assert.Equal(HttpStatusCode.OK, api.Post("StoreItemStorage/Post", new { Id = stock, Amount = 12m }).StatusCode);
                Assert.Equal(HttpStatusCode.OK, api.Post("StoreItemStorage/ReduceStorageAmount", new { Id = stock, Amount = 4.5m }).StatusCode);
                // Set to 12, then reduced by 4.5: 12 - 4.5 = 7.5.
                Assert.Equal(7.5m, (decimal)Api.Read<JArray>(api.Get("StoreItems/Get?itemNumber=" + number))[0]["StoreItemStorageAmounts"][0]["Amount"]);
                // A stock id that does not exist gives NotFound.
                Assert.Equal(HttpStatusCode.NotFound, api.Post("StoreItemStorage/ReduceStorageAmount", new { Id = stock + 100000, Amount = 1m }).StatusCode);
            }
        }

        [Fact]
        public void CustomersFromTheTillGetBonusCardsAndAreRead()
        {
            var a = TestStore.Create();
            var b = TestStore.Create();
            // Only K1 customers get an org number, org followed by the store id, so each is unique
            // per store; K2's is empty.
            string org = "55" + Api.Unique;
            Func<TestStore, string, string, object> customer = (s, nr, name) => new
            {
                Id = 1, StoreId = s.Id, CustomerNumber = nr, FirstName = name, LastName = "Svensson", OrgNumber = nr == "K1" ? org + s.Id : "",
                Email = name.ToLower() + "@example.com", Creditlimit = 1000m, CreditOk = true, Points = 3,
                PaymentTerms = new { Id = 1, Code = "30", Name = "30 dagar", Days = 30 },
                DeliveryMethod = new { Id = 1, Code = "P", Name = "Post" },
                CustomerCategory = new { Id = 1, Category = "Stamkund" }
            };
            using (var api = Api.SignedIn())
            {
                // Other tests may add customers at the same time, so after posting the count is
                // checked only as a lower bound.
                int before = Api.Read<int>(api.Get("StoreCustomer/GetCount"));
                var post = api.Post("storecustomer/Post", new[] { customer(a, "K1", "Anna"), customer(a, "K2", "Bo"), customer(b, "K1", "Cilla") });
                // This answer has a space after the opening parenthesis, unlike the items answer.
                Assert.Contains("( 0 ignored, 0 updated, 3 created)", TillData.Text(post));
                Assert.InRange(Api.Read<int>(api.Get("StoreCustomer/GetCount")), before + 3, int.MaxValue);

                var cilla = Api.Read<JObject>(api.Get("StoreCustomer/Get?customerNr=K1&storeId=" + b.Id));
                Assert.Equal("Cilla", (string)cilla["FirstName"]);
                // Each new customer gets a bonus card with a nine-digit number.
                Assert.Matches("^[0-9]{9}$", (string)cilla["BonusCard"]["CardNumber"]);
                Assert.Equal("30 dagar", (string)cilla["PaymentTerms"]["Name"]);
                Assert.Equal("Stamkund", (string)cilla["CustomerCategory"]["Category"]);

                var byId = Api.Read<JObject>(api.Get("StoreCustomer/Get?customerId=" + (int)cilla["Id"]));
                Assert.Equal(b.Id, (int)byId["StoreId"]);
                // Anna is found by her org number alone.
                Assert.Equal("Anna", (string)Api.Read<JObject>(api.Get("StoreCustomer/Get?orgNr=" + org + a.Id))["FirstName"]);
                Assert.Contains(Api.Read<JArray>(api.Get("StoreCustomer/Get")), c => (int)c["Id"] == (int)cilla["Id"]);

                // Posted again, the customer is updated; the bonus card stays.
                post = api.Post("storecustomer/Post", new[] { customer(b, "K1", "Cecilia") });
                Assert.Contains("( 0 ignored, 1 updated, 0 created)", TillData.Text(post));
                var again = Api.Read<JObject>(api.Get("StoreCustomer/Get?customerNr=K1&storeId=" + b.Id));
                Assert.Equal("Cecilia", (string)again["FirstName"]);
                Assert.Equal((string)cilla["BonusCard"]["CardNumber"], (string)again["BonusCard"]["CardNumber"]);
                // An unknown customer number answers 500.
                Assert.Equal(HttpStatusCode.InternalServerError, api.Get("StoreCustomer/Get?customerNr=K9&storeId=" + b.Id).StatusCode);
            }
        }

        [Fact]
        public void SuppliersFromTheTillAreStoredOncePerStore()
        {
            var a = TestStore.Create();
            var b = TestStore.Create();
            string name = "Grossisten " + Api.Unique;
            // The till sends ID 0 and its own number as OldID; the second post below repeats A's
            // number 1.
            Func<TestStore, int, string, object> supplier = (s, oldId, n) => new
            {
                ID = 0, OldID = oldId, StoreID = s.Id, Name = n, SupplierNo = "L" + oldId, CurrencyId = s.CurrencyId, City = "Malmö"
            };
            using (var api = Api.SignedIn())
            {
                var post = api.Post("Supplier/PostSuppliers/", new[] { supplier(a, 1, name), supplier(a, 2, name + " Bageri"), supplier(b, 1, name) });
                // A supplier post answers 201 Created.
                Assert.Equal(HttpStatusCode.Created, post.StatusCode);
                // Posted again (a new address): still one row per till number and store.
                api.Post("Supplier/PostSuppliers/", new[] { supplier(a, 1, name) });

                // Three rows but two distinct names across the two stores.
                var names = Api.Read<JArray>(api.Post("Supplier/GetUniqueNames", new[] { a.Id, b.Id })).Select(s => (string)s["Name"]).ToList();
                Assert.Equal(new[] { name, name + " Bageri" }, names.OrderBy(s => s));

                var unlinked = Api.Read<JArray>(api.Post("Supplier/GetUnlinked", new { StoreRights = new[] { a.Id, b.Id } }));
                // None of the three rows is linked to a chain supplier, and two of them share the
                // first name.
                Assert.Equal(3, unlinked.Count);
                Assert.Equal(2, unlinked.Count(s => (string)s["StoreSupplierName"] == name));
                Assert.Empty(Api.Read<JArray>(api.Post("Supplier/GetLinked", new { StoreRights = new[] { a.Id, b.Id } })));
            }
        }

        [Fact]
        public void CashiersFromTheTillAreCreatedAndUpdated()
        {
            var a = TestStore.Create();
            var b = TestStore.Create();
            // Username is the lowered full name and the signature is its first two letters in
            // upper case. The staff card has spaces around it.
            Func<TestStore, int, string, object> user = (s, till, name) => new
            {
                StoreId = s.Id, PcKassaId = till, FullName = name, Username = name.ToLower(), Password = "pw", Signature = name.Substring(0, 2).ToUpper(),
                Email = "", StaffCard = " 123 "
            };
            using (var api = Api.SignedIn())
            {
                // Each new till user in a store answers 201; till number 1 appears in both stores.
                Assert.Equal(HttpStatusCode.Created, api.Post("StoreUser/Post", user(a, 1, "Karin")).StatusCode);
                Assert.Equal(HttpStatusCode.Created, api.Post("StoreUser/Post", user(a, 2, "Lars")).StatusCode);
                Assert.Equal(HttpStatusCode.Created, api.Post("StoreUser/Post", user(b, 1, "Maja")).StatusCode);
                // The same till user again: updated, not added.
                Assert.Equal(HttpStatusCode.OK, api.Post("StoreUser/Post", user(a, 1, "Karin K")).StatusCode);
            }
            Assert.Equal(2, Api.Scalar("SELECT COUNT(*) FROM anvandare WHERE butikregisterid = @s", "@s", a.Id));
            // The repeated post keeps one row for till 1, with the new name and the staff card
            // trimmed to 123.
            Assert.Equal(1, Api.Scalar("SELECT COUNT(*) FROM anvandare WHERE butikregisterid = @s AND pckassaid = 1 AND namn = 'Karin K' AND kort = '123'", "@s", a.Id));
            Assert.Equal(1, Api.Scalar("SELECT COUNT(*) FROM anvandare WHERE butikregisterid = @s", "@s", b.Id));
        }

        [Fact]
        public void SearchFindsItemsDepartmentsSuppliersStoresAndCashiersByPartOfTheirText()
        {
            // t is lowercase and unique, so only this test's rows contain it.
            string t = "zq" + Api.Unique + "w";
            var a = TestStore.Create("Sökbutik " + t);
            var b = TestStore.Create();
            int unit = 1;
            // No action makes chain departments or chain suppliers.
            int chain = PriceData.ChainDepartment(a.RegionId, "Kedjefrukt " + t);
            // A chain supplier, inserted directly; scope_identity returns its new id.
            int supplier = Api.Scalar("INSERT INTO leverantorerregion (namn, valuta) VALUES (@n, @v); SELECT CAST(scope_identity() AS int)", "@n", "Kedjegrossist " + t, "@v", a.CurrencyId).Value;
            using (var api = Api.SignedIn())
            {
                // Both stores get an item described with t. B's has number SÖK t B, and the first
                // search leaves B out of its store list.
                api.Post("StoreDepartments/Post", new[] { TillData.Department(a, 1, "Frukt"), TillData.Department(b, 1, "Frukt") });
                api.Post("StoreItems/Post", new[]
                {
                    TillData.Item(a, 1, 1, "SÖK" + t, "Sökäpple " + t, 10m, unit, "B" + t), TillData.Item(b, 1, 1, "SÖK" + t + "B", "Sökäpple " + t, 10m, unit)
                });
                // A cashier whose name contains t, with no username or password.
                api.Post("StoreUser/Post", new { StoreId = a.Id, PcKassaId = 1, FullName = "Kassör " + t, Signature = "KS" });
                int item = (int)Api.Read<JArray>(api.Get("StoreItems/Get?itemNumber=SÖK" + t))[0]["Id"];

                // No type: the store-level and chain-level kinds, in the given stores only; the
                // text matches in any case.
                var hits = Api.Read<JArray>(api.Post("Search/Search", new { SearchString = t.ToUpper(), Results = 10, StoreIds = new[] { a.Id } }));
                // True when some hit has both the given type number and the given id.
                Func<int, int, bool> hit = (type, id) => hits.Any(h => (int)h["Type"] == type && (int)h["Id"] == id);
                // Types 1, 2 and 3 each find the same item, by number, description and barcode.
                Assert.True(hit(1, item), "item number");
                Assert.True(hit(2, item), "item description");
                Assert.True(hit(3, item), "barcode");
                Assert.True(hit(5, chain), "chain department");
                Assert.True(hit(6, a.Id), "store");
                Assert.True(hit(8, supplier), "chain supplier");
                // Cashier hits are matched by name.
                Assert.Contains(hits, h => (int)h["Type"] == 7 && (string)h["Name"] == "Kassör " + t);
                // B's item is missing because StoreIds holds only A.
                Assert.DoesNotContain(hits, h => (string)h["Name"] == "SÖK" + t + "B");

                var byType = Api.Read<JArray>(api.Post("Search/Search", new { SearchString = "sökÄPPLE " + t, Results = 10, StoreIds = new[] { a.Id, b.Id }, Types = new[] { 2 } }));
                // With Types limited to 2, the description search over both stores finds both
                // items, and mixed case still matches.
                Assert.Equal(2, byType.Count);
                Assert.All(byType, h => Assert.Equal(2, (int)h["Type"]));
            }
        }
    }
}
