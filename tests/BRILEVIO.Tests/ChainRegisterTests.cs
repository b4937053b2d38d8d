/*
 * Integration tests that drive the chain-level register endpoints through a signed-in HTTP client
 * and check both the JSON replies and the rows left in the database. Each test builds its own data
 * with TestStore.Create and direct SQL through Api.Scalar. Names get the Api.Unique suffix so that
 * lookups by name find only the rows the test made. Most tests follow the same order: create, read
 * back, update, then check that an unknown or invalid id gets the expected error status. Later
 * assertions depend on earlier calls in the same test, so the steps within a test can't be
 * reordered.
 */
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRILEVIO.Tests
{
    /// <summary>
    /// The chain's registers (regions, store categories, VAT, chain departments, suppliers, customer
    /// categories, chain items, size collections) and what the tills fetch of them.
    /// </summary>
    public class ChainRegisterTests
    {
        /// <summary>A chain department with a name and the 25 % VAT in the store's region; no action makes one.</summary>
        private static int ChainDepartment(TestStore store, string name)
        {
            // PriceData.ChainDepartment is given the store's region and returns the new department
            // id, which both inserts below use as @c.
            int id = PriceData.ChainDepartment(store.RegionId, name);
            // One batch writes the VAT link with momsid 1 and the department's membership in the
            // region. The trailing SELECT 0 gives Api.Scalar a value to read. The chain department
            // test later expects this VAT to read back as 1.25 and this region link to appear
            // under Regions.
            Api.Scalar("INSERT INTO varugrupperregionmoms (varugruppregionid, momsid, RegionId) VALUES (@c, @m, @r); " +
                       "INSERT INTO region_varugrupperregion (regionid, varugrupperregionid) VALUES (@r, @c); SELECT 0", "@c", id, "@r", store.RegionId, "@m", 1);
            return id;
        }

        /// <summary>
        /// Id -1 marks a posted region as new. The reply text reports how many rows were
        /// overwritten and created, and a second post with the real id turns the counts into 1
        /// overwritten, 0 created.
        /// </summary>
        [Fact]
        public void RegionsAreCreatedReadAndDescribed()
        {
            var store = TestStore.Create();
            string description = "Region syd " + Api.Unique;
            using (var api = Api.SignedIn())
            {
                var post = api.Post("Region/Post", new[] { new { Id = -1, Name = "x", RegionDescription = description, Country = new { Id = store.LandId } } });
                Assert.Equal(HttpStatusCode.Created, post.StatusCode);
                Assert.Contains("0 overwritten, 1 created", TillData.Text(post));

                var inCountry = Api.Read<JArray>(api.Get("Region/GetByCountry?countryId=" + store.LandId));
                // Exactly two regions are expected in the store's country: the one posted here and
                // one other. Any further region added to that country would break this count.
                Assert.Equal(2, inCountry.Count);
                var created = inCountry.Single(r => (string)r["RegionDescription"] == description);
                int id = (int)created["Id"];
                Assert.Equal(store.LandId, (int)created["Country"]["Id"]);
                // The region's Name is expected to equal its country's name, not the posted "x".
                // So the Name sent in the request is not what comes back.
                Assert.Equal((string)created["Country"]["CountryName"], (string)created["Name"]);
                Assert.Equal(1, (int)created["ChainId"]);

                Assert.Contains(Api.Read<JArray>(api.Get("Region")), r => (int)r["Id"] == id);
                // An empty filter object still returns the new region, so an empty filter excludes
                // nothing that the test can see.
                Assert.Contains(Api.Read<JArray>(api.Post("Region/PostWithFilter", new { })), r => (int)r["Id"] == id);

                post = api.Post("Region/Post", new[] { new { Id = id, Name = "x", RegionDescription = description + " och väst", Country = new { Id = store.LandId } } });
                Assert.Contains("1 overwritten, 0 created", TillData.Text(post));
                Assert.Equal(description + " och väst", (string)Api.Read<JObject>(api.Get("Region/Get?id=" + id))["RegionDescription"]);

                // The region names a country id of -5 and gives no description; the post is
                // refused with NotAcceptable rather than creating anything.
                Assert.Equal(HttpStatusCode.NotAcceptable, api.Post("Region/Post", new[] { new { Id = -1, Name = "y", Country = new { Id = -5, CountryName = "Ingenland" + Api.Unique } } }).StatusCode);
                // Adding 100000 to a real id gives an id that the tests assume doesn't exist.
                // Later tests use the same pattern to check NotFound.
                Assert.Equal(HttpStatusCode.NotFound, api.Get("Region/Get?id=" + (id + 100000)).StatusCode);
            }
        }

        /// <summary>
        /// A category post without Id answers Created and links the category to each listed store.
        /// A post with Id answers OK, renames the category and replaces its store list.
        /// </summary>
        [Fact]
        public void StoreCategoriesAreSavedAndRemoved()
        {
            var a = TestStore.Create();
            var b = TestStore.Create();
            string name = "Kategori " + Api.Unique;
            using (var api = Api.SignedIn())
            {
                Assert.Equal(HttpStatusCode.Created, api.Post("StoreCategories", new { Name = name, StoreIds = new[] { a.Id, b.Id } }).StatusCode);
                int id = Api.Scalar("SELECT id FROM butikskategorier WHERE namn = @n", "@n", name).Value;
                Assert.Equal(2, Api.Scalar("SELECT COUNT(*) FROM butikregister_butikskategorier WHERE butikskategorierid = @c", "@c", id));

                Assert.Equal(HttpStatusCode.OK, api.Post("StoreCategories", new { Id = id, Name = name + " B", StoreIds = new[] { b.Id } }).StatusCode);
                // Api.Scalar reads one value, and the update sent only b, so b's id is expected as
                // the sole remaining link.
                Assert.Equal(b.Id, Api.Scalar("SELECT butikregisterid FROM butikregister_butikskategorier WHERE butikskategorierid = @c", "@c", id));
                Assert.Equal(id, Api.Scalar("SELECT id FROM butikskategorier WHERE namn = @n", "@n", name + " B"));

                Assert.Equal(HttpStatusCode.OK, api.Delete("StoreCategories/" + id).StatusCode);
                // After the delete, the row is still found with borttagen = 1, so deleting a store
                // category flags it rather than removing it.
                Assert.Equal(id, Api.Scalar("SELECT id FROM butikskategorier WHERE id = @c AND borttagen = 1", "@c", id));
                Assert.Equal(HttpStatusCode.NotFound, api.Delete("StoreCategories/" + (id + 100000)).StatusCode);
                // Id 0 is answered with BadRequest, which is a different status from the NotFound
                // given for an unknown id.
                Assert.Equal(HttpStatusCode.BadRequest, api.Delete("StoreCategories/0").StatusCode);
            }
        }

        [Fact]
        public void VatRatesAreListed()
        {
            using (var api = Api.SignedIn())
            {
                // The test depends on a Vat row with Id 10 already existing. Single throws if that
                // row is absent or repeated.
                var vat = Api.Read<JArray>(api.Get("Vat")).Single(v => (int)v["Id"] == 10);
                Assert.Equal(4, (int)vat["LandId"]);
                Assert.Equal(1.14m, (decimal)vat["VatValue"]);
            }
        }

        [Fact]
        public void ChainDepartmentsAreReadAndStoreDepartmentsLinkedAndUnlinked()
        {
            var a = TestStore.Create();
            var b = TestStore.Create();
            int chain = ChainDepartment(a, "Kedjefrukt");
            // A sales department (forsaljning 1).
            Api.Scalar("UPDATE varugrupperregion SET forsaljning = 1 WHERE id = @c; SELECT 0", "@c", chain);
            using (var api = Api.SignedIn())
            {
                // Departments are posted by number per store, and TillData.DepartmentId resolves
                // their database ids afterwards. So a and b can both use number 1 and still get
                // the distinct ids a1 and b1.
                api.Post("StoreDepartments/Post", new[] { TillData.Department(a, 1, "Frukt"), TillData.Department(a, 2, "Bröd"), TillData.Department(b, 1, "Frukter") });
                int a1 = TillData.DepartmentId(a, 1), a2 = TillData.DepartmentId(a, 2), b1 = TillData.DepartmentId(b, 1);

                // Index 0 is read from each list because the helper made exactly one VAT row and
                // one region link for this department.
                var one = Api.Read<JObject>(api.Get("ChainDepartments/Get?id=" + chain));
                Assert.Equal("Kedjefrukt", (string)one["ChainDepartmentNames"][0]["Name"]);
                Assert.True((bool)one["Sales"]);
                Assert.Equal(1.25m, (decimal)one["ChainDepartmentVats"][0]["Vat"]["VatValue"]);
                Assert.Equal(a.RegionId, (int)one["Regions"][0]["Id"]);
                Assert.Contains(Api.Read<JArray>(api.Get("ChainDepartments")), d => (int)d["Id"] == chain);

                // The last id of the list is the chain department.
                Assert.Equal(HttpStatusCode.OK, api.Post("ChainDepartments/LinkDepartments", new[] { a1, b1, chain }).StatusCode);
                // rights limits the linked and unlinked lists to stores a and b. After the first
                // link call, a2 is the only one of the three left unlinked.
                var rights = new { StoreRights = new[] { a.Id, b.Id } };
                var linked = Api.Read<JArray>(api.Post("StoreDepartments/PostLinked", rights));
                // OrderBy makes the comparison independent of the order in which the server
                // returns rows.
                Assert.Equal(new[] { a1, b1 }, linked.Select(d => (int)d["StoreDepartmentId"]).OrderBy(i => i));
                Assert.All(linked, d => Assert.Equal("Kedjefrukt", (string)d["ChainDepartmentName"]));
                Assert.Equal(new[] { a2 }, Api.Read<JArray>(api.Post("StoreDepartments/PostUnlinked", rights)).Select(d => (int)d["StoreDepartmentId"]));

                // The posted store list [b.Id] narrows the result to store b. Only Frukter comes
                // back, even though a1 is linked to the same chain department.
                var ofChain = Api.Read<JArray>(api.Post("StoreDepartments/GetByChainDepartmentId?id=" + chain, new[] { b.Id }));
                Assert.Equal("Frukter", (string)ofChain.Single()["StoreDepartmentNames"][0]["Name"]);

                // UnlinkDepartments takes bare store department ids, while
                // LinkDepartmentsSlickGrid takes explicit pairs. After a1 is swapped for a2, the
                // linked and unlinked lists trade those two ids.
                Assert.Equal(HttpStatusCode.OK, api.Post("ChainDepartments/UnlinkDepartments", new[] { a1 }).StatusCode);
                Assert.Equal(HttpStatusCode.OK, api.Post("ChainDepartments/LinkDepartmentsSlickGrid", new[] { new { StoreDepartmentId = a2, ChainDepartmentId = chain } }).StatusCode);
                Assert.Equal(new[] { a2, b1 }, Api.Read<JArray>(api.Post("StoreDepartments/PostLinked", rights)).Select(d => (int)d["StoreDepartmentId"]).OrderBy(i => i));
                Assert.Equal(new[] { a1 }, Api.Read<JArray>(api.Post("StoreDepartments/PostUnlinked", rights)).Select(d => (int)d["StoreDepartmentId"]));
            }
        }

        [Fact]
        public void DepartmentCategoriesGroupChainDepartments()
        {
            var store = TestStore.Create();
            int fruit = ChainDepartment(store, "Frukt"), bread = ChainDepartment(store, "Bröd");
            string name = "Livs " + Api.Unique;
            using (var api = Api.SignedIn())
            {
                // The category is created with two chain departments, which should give two rows
                // in the link table counted by links below.
                Assert.Equal(HttpStatusCode.Created, api.Post("DepartmentCategory", new { Description = name, ChainDepartmentIds = new[] { fruit, bread } }).StatusCode);
                int id = Api.Scalar("SELECT CAST(id AS int) FROM varugruppskategorier WHERE benamning = @n", "@n", name).Value;
                // links runs its query again on each call, so every assertion sees the count
                // current at that moment.
                Func<int?> links = () => Api.Scalar("SELECT COUNT(*) FROM varugrupperregion_varugruppskategorier WHERE varugruppskategorierid = @c", "@c", id);
                Assert.Equal(2, links());
                // No varugrupperregion row has an id above bread, so creating the category made no
                // extra chain departments. This holds only if nothing else inserts into that table
                // meanwhile.
                Assert.Equal(0, Api.Scalar("SELECT COUNT(*) FROM varugrupperregion WHERE id > @b", "@b", bread));

                // Posting with Id replaces the whole set of chain departments: sending only bread
                // takes the link count from 2 to 1.
                Assert.Equal(HttpStatusCode.OK, api.Post("DepartmentCategory", new { Id = id, Description = name, ChainDepartmentIds = new[] { bread } }).StatusCode);
                Assert.Equal(1, links());
                Assert.Equal(HttpStatusCode.OK, api.Delete("DepartmentCategory/" + id).StatusCode);
                // Here the row is gone after delete, unlike store categories, which stay flagged.
                // A second delete is therefore NotFound.
                Assert.Null(Api.Scalar("SELECT CAST(id AS int) FROM varugruppskategorier WHERE id = @c", "@c", id));
                Assert.Equal(HttpStatusCode.NotFound, api.Delete("DepartmentCategory/" + id).StatusCode);
            }
        }

        [Fact]
        public void ChainSuppliersAreCountedAndStoreSuppliersLinkedAndUnlinked()
        {
            var a = TestStore.Create();
            string name = "Kedjegrossist " + Api.Unique;
            using (var api = Api.SignedIn())
            {
                // The count is read before and after a direct insert into leverantorerregion, so
                // GetCount must reflect rows made outside the API and rise by exactly one.
                int before = Api.Read<int>(api.Get("ChainSuppliers/GetCount"));
                int chain = Api.Scalar("INSERT INTO leverantorerregion (namn, valuta) VALUES (@n, @v); SELECT CAST(scope_identity() AS int)", "@n", name, "@v", a.CurrencyId).Value;
                Assert.Equal(before + 1, Api.Read<int>(api.Get("ChainSuppliers/GetCount")));

                // The posted suppliers carry no database id. Their ids are read back from the
                // unlinked list by name, and Single throws if a name repeats within store a.
                api.Post("Supplier/PostSuppliers/", new[]
                {
                    new { OldID = 1, StoreID = a.Id, Name = "Grossisten", CurrencyId = a.CurrencyId },
                    new { OldID = 2, StoreID = a.Id, Name = "Bagarn", CurrencyId = a.CurrencyId }
                });
                var rights = new { StoreRights = new[] { a.Id } };
                var unlinked = Api.Read<JArray>(api.Post("Supplier/GetUnlinked", rights));
                int grossisten = unlinked.Where(s => (string)s["StoreSupplierName"] == "Grossisten").Select(s => (int)s["StoreSupplierId"]).Single();
                int bagarn = unlinked.Where(s => (string)s["StoreSupplierName"] == "Bagarn").Select(s => (int)s["StoreSupplierId"]).Single();

                // Both store suppliers are linked to the same chain supplier in one call, so every
                // linked row should report the chain supplier's name.
                Assert.Equal(HttpStatusCode.OK, api.Post("ChainSuppliers/LinkSupplier", new[]
                {
                    new { StoreSupplierId = grossisten, ChainSupplierId = chain }, new { StoreSupplierId = bagarn, ChainSupplierId = chain }
                }).StatusCode);
                var linked = Api.Read<JArray>(api.Post("Supplier/GetLinked", rights));
                Assert.Equal(2, linked.Count);
                Assert.All(linked, s => Assert.Equal(name, (string)s["ChainSupplierName"]));

                // UnlinkSupplier takes store supplier ids only. Afterwards each of the two lists
                // holds exactly one of the suppliers.
                Assert.Equal(HttpStatusCode.OK, api.Post("ChainSuppliers/UnlinkSupplier", new[] { bagarn }).StatusCode);
                Assert.Equal(grossisten, (int)Api.Read<JArray>(api.Post("Supplier/GetLinked", rights)).Single()["StoreSupplierId"]);
                Assert.Equal(bagarn, (int)Api.Read<JArray>(api.Post("Supplier/GetUnlinked", rights)).Single()["StoreSupplierId"]);
            }
        }

        [Fact]
        public void ChainCustomerCategoriesAreCreatedAndUpdated()
        {
            string name = "Företagskund " + Api.Unique;
            using (var api = Api.SignedIn())
            {
                // NoBonus and SPCSCode are checked through the ejbonus and spcskod columns in the
                // query below. Value throws if no matching row was saved.
                Assert.Equal(HttpStatusCode.Created, api.Post("ChainCustomerCategory", new { Name = name, NoBonus = true, SPCSCode = "F1" }).StatusCode);
                int id = Api.Scalar("SELECT id FROM kundkategorihk WHERE namn = @n AND ejbonus = 1 AND spcskod = 'F1'", "@n", name).Value;

                // The update sends no SPCSCode and adds Note. The check reads anteckning but
                // doesn't say what became of spcskod.
                Assert.Equal(HttpStatusCode.OK, api.Post("ChainCustomerCategory", new { Id = id, Name = name, NoBonus = false, Note = "Faktura" }).StatusCode);
                Assert.Equal(id, Api.Scalar("SELECT id FROM kundkategorihk WHERE namn = @n AND ejbonus = 0 AND anteckning = 'Faktura'", "@n", name));
                // An unknown id gets NotFound, so a post with an Id only updates an existing row
                // and never creates one.
                Assert.Equal(HttpStatusCode.NotFound, api.Post("ChainCustomerCategory", new { Id = id + 100000, Name = name }).StatusCode);
            }
        }

        [Fact]
        public void ChainItemsArePostedFetchedByTheirStoreAndCheckedIn()
        {
            var a = TestStore.Create();
            var b = TestStore.Create();
            int chain = ChainDepartment(a, "Kedjefrukt");
            // Unit 1 is used as a fixed id that must already exist.
            int unit = 1;
            string number = "K" + Api.Unique;
            // chainItem builds one item body keyed by the shared number. It has one description
            // and one price in a's region, plus an update schedule for store a only, dated a
            // minute in the past. The buy price is half the sell price, so 12 gives 6.
            Func<int, string, decimal, object> chainItem = (id, description, price) => new
            {
                Id = id, ItemNumber = number, BarCode = "7300" + number, CatalogNumber = "KAT",
                ChainDepartment = new { Id = chain }, Unit = new { Id = unit },
                ChainItemDescriptions = new[] { new { RegionId = a.RegionId, Description = description } },
                ChainItemPrices = new[] { new { RegionId = a.RegionId, BuyPrice = price / 2, Sellprice = price } },
                ChainItemUpdateSchedules = new[] { new { StoreId = a.Id, UpdateTime = DateTime.UtcNow.AddMinutes(-1) } }
            };
            // lastUpdate is DateTime.MinValue, formatted and URL-escaped, so the time filter drops
            // nothing by age. Which items come back then depends on the store and on check-in
            // state.
            string since = "&lastUpdate=" + Uri.EscapeDataString(DateTime.MinValue.ToString("yyyy-MM-dd HH:mm:ss"));
            using (var api = Api.SignedIn())
            {
                // All ignore attributes are reset to false first, so settings left by
                // IgnoreAttributesAreStoredAndRead don't affect the posts below.
                api.Post("ChainItems/PostIgnoreAttribute", new { Description = false, Barcode = false, CatalogueNo = false, Supplier = false, BuyPrice = false, ExtraFields = false, IgnoreExisting = false });
                var post = api.Post("ChainItems/Post", new[] { chainItem(-1, "Kedjeäpple", 12m) });
                Assert.Equal(HttpStatusCode.OK, post.StatusCode);
                Assert.Contains("0 overwritten, 1 created and 0 failed", TillData.Text(post));

                var fetched = Api.Read<JArray>(api.Get("chainitems/get/?storeId=" + a.Id + since));
                var item = (JObject)fetched.Single(i => (string)i["ItemNumber"] == number);
                Assert.Equal("Kedjeäpple", (string)item["ChainItemDescriptions"].Single()["Description"]);
                Assert.Equal(12m, (decimal)item["ChainItemPrices"].Single()["Sellprice"]);
                Assert.Equal("Kedjefrukt", (string)item["ChainDepartment"]["ChainDepartmentNames"][0]["Name"]);
                // Store b has no update schedule for the item, so the item is not fetched for b.
                Assert.DoesNotContain(Api.Read<JArray>(api.Get("chainitems/get/?storeId=" + b.Id + since)), i => (string)i["ItemNumber"] == number);

                // The store checks the item in: it is not fetched again until it is changed.
                Assert.Equal(HttpStatusCode.OK, api.Get("ChainItems/CheckIn?id=" + (int)item["Id"] + "&storeId=" + a.Id).StatusCode);
                // After check-in, the same since filter no longer returns the item for a.
                Assert.DoesNotContain(Api.Read<JArray>(api.Get("chainitems/get/?storeId=" + a.Id + since)), i => (string)i["ItemNumber"] == number);
                // Checking the item in for b, which has no schedule for it, gets NotFound.
                Assert.Equal(HttpStatusCode.NotFound, api.Get("ChainItems/CheckIn?id=" + (int)item["Id"] + "&storeId=" + b.Id).StatusCode);

                // Posting again under the item's id counts as an overwrite. It makes the item
                // fetchable for a again, with the new text and price.
                post = api.Post("ChainItems/Post", new[] { chainItem((int)item["Id"], "Kedjeäpple röd", 14m) });
                Assert.Contains("1 overwritten, 0 created and 0 failed", TillData.Text(post));
                item = (JObject)Api.Read<JArray>(api.Get("chainitems/get/?storeId=" + a.Id + since)).Single(i => (string)i["ItemNumber"] == number);
                Assert.Equal("Kedjeäpple röd", (string)item["ChainItemDescriptions"].Single()["Description"]);
                Assert.Equal(14m, (decimal)item["ChainItemPrices"].Single()["Sellprice"]);

                // Posted under another id, the item is found by its number and its text and price are replaced.
                api.Post("ChainItems/Post", new[] { chainItem(0, "Kedjeäpple grön", 15m) });
                // Single still finds one item with this number after the post with Id 0, so that
                // post replaced the existing item instead of adding a second.
                item = (JObject)Api.Read<JArray>(api.Get("chainitems/get/?storeId=" + a.Id + since)).Single(i => (string)i["ItemNumber"] == number);
                Assert.Equal("Kedjeäpple grön", (string)item["ChainItemDescriptions"].Single()["Description"]);
                Assert.Equal(15m, (decimal)item["ChainItemPrices"].Single()["Sellprice"]);

                // A nonzero Id with an unknown item number and no other fields is refused as
                // BadRequest.
                Assert.Equal(HttpStatusCode.BadRequest, api.Post("ChainItems/Post", new[] { new { Id = 5, ItemNumber = "finns-inte" + Api.Unique } }).StatusCode);
            }
        }

        [Fact]
        public void IgnoreAttributesAreStoredAndRead()
        {
            using (var api = Api.SignedIn())
            {
                // The values are mixed so that the read-back can tell each field apart from a
                // default.
                var set = new { Description = false, Barcode = true, CatalogueNo = false, Supplier = true, BuyPrice = false, ExtraFields = false, IgnoreExisting = true };
                Assert.Equal(HttpStatusCode.OK, api.Post("ChainItems/PostIgnoreAttribute", set).StatusCode);
                var read = Api.Read<JObject>(api.Get("ChainItems/GetIgnoreAttribute"));
                Assert.True((bool)read["Barcode"] && (bool)read["Supplier"] && (bool)read["IgnoreExisting"]);
                Assert.False((bool)read["Description"]);
                // Everything is reset to false so that other tests start from known settings.
                // IgnoreExisting is read again to confirm the reset.
                api.Post("ChainItems/PostIgnoreAttribute", new { Description = false, Barcode = false, CatalogueNo = false, Supplier = false, BuyPrice = false, ExtraFields = false, IgnoreExisting = false });
                Assert.False((bool)Api.Read<JObject>(api.Get("ChainItems/GetIgnoreAttribute"))["IgnoreExisting"]);

                Assert.Equal(HttpStatusCode.OK, api.Post("ChainItems/PostIgnoreAttributeChainItemImport", new { Barcode = true, Extra3 = true, SellPrice = false }).StatusCode);
                var import = Api.Read<JObject>(api.Get("ChainItems/GetIgnoreAttributeChainItemImport"));
                Assert.True((bool)import["Barcode"] && (bool)import["Extra3"]);
                Assert.False((bool)import["SellPrice"]);
                Assert.Equal(1, Api.Scalar("SELECT COUNT(*) FROM ignoreraattributkedjeartikelimport WHERE nyckel = 'Extra3' AND varde = 'True'"));
                // An empty object is posted at the end; what it leaves stored is not checked here.
                api.Post("ChainItems/PostIgnoreAttributeChainItemImport", new { });
            }
        }

        [Fact]
        public void TheAssortmentOfAStoreIsFetched()
        {
            var a = TestStore.Create();
            var b = TestStore.Create();
            string code = "SORT" + Api.Unique;
            // The assortment and its link to store a are inserted directly, so only the read
            // endpoint is under test.
            int assortment = Api.Scalar("INSERT INTO sortiment (sortimentkod) VALUES (@k); SELECT CAST(scope_identity() AS int)", "@k", code).Value;
            Api.Scalar("INSERT INTO butikregister_sortiment (butikregisterid, sortimentid) VALUES (@s, @a); SELECT 0", "@s", a.Id, "@a", assortment);
            using (var api = Api.SignedIn())
            {
                var ofA = Api.Read<JArray>(api.Get("StoreAssortment/get/?storeid=" + a.Id));
                Assert.Equal(code, (string)ofA.Single()["Assortment"]["AssortmentCode"]);
                Assert.Equal(a.Id, (int)ofA.Single()["StoreId"]);
                // b has no link row, so its assortment list is expected to be empty rather than an
                // error.
                Assert.Empty(Api.Read<JArray>(api.Get("StoreAssortment/get/?storeid=" + b.Id)));
            }
        }

        [Fact]
        public void SizeCollectionsAreSavedAndDeleted()
        {
            string name = "Storlekar " + Api.Unique;
            using (var api = Api.SignedIn())
            {
                // A new collection gets Created, and each named size becomes a row in
                // storleksuppsattningarkolumner.
                Assert.Equal(HttpStatusCode.Created, api.Post("SizeCollection", new { Name = name, Sizes = new[] { new { Name = "S" }, new { Name = "M" } } }).StatusCode);
                int id = Api.Scalar("SELECT id FROM storleksuppsattningar WHERE namn = @n", "@n", name).Value;
                int small = Api.Scalar("SELECT id FROM storleksuppsattningarkolumner WHERE storleksuppsattningid = @s AND namn = 'S'", "@s", id).Value;

                // A size sent with an existing Id is renamed, and Id 0 adds a new size. M is not
                // sent but stays, giving three rows: Small, M and L.
                Assert.Equal(HttpStatusCode.OK, api.Post("SizeCollection", new { Id = id, Name = name, Sizes = new[] { new { Id = small, Name = "Small" }, new { Id = 0, Name = "L" } } }).StatusCode);
                Assert.Equal(3, Api.Scalar("SELECT COUNT(*) FROM storleksuppsattningarkolumner WHERE storleksuppsattningid = @s", "@s", id));
                // Renaming keeps the row's id, so S and Small resolve to the same id.
                Assert.Equal(small, Api.Scalar("SELECT id FROM storleksuppsattningarkolumner WHERE storleksuppsattningid = @s AND namn = 'Small'", "@s", id));

                Assert.Equal(HttpStatusCode.OK, api.Delete("SizeCollection/" + id).StatusCode);
                // Delete removes the collection row outright. A second delete and any later update
                // of that id are NotFound.
                Assert.Null(Api.Scalar("SELECT id FROM storleksuppsattningar WHERE id = @s", "@s", id));
                Assert.Equal(HttpStatusCode.NotFound, api.Delete("SizeCollection/" + id).StatusCode);
                Assert.Equal(HttpStatusCode.NotFound, api.Post("SizeCollection", new { Id = id, Name = name, Sizes = new object[0] }).StatusCode);
            }
        }
    }
}
