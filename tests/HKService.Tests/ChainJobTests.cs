/*
 * Checks the jobs that bring head office's chain data into the till: chain items, discount groups
 * and temporary prices. The helpers set up the head-office side. ChainDepartment inserts a region
 * department with its name, VAT link and region link. ChainItem shapes the body the
 * ChainItems/Post action takes, and PostChainItem posts one item and looks up its id. Each test
 * then runs a job through till.Sync, reads the till's tables, and uses Fetch on head office's get
 * actions to see whether the till's confirmation arrived there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace HKService.Tests
{
    /// <summary>
    /// The jobs that bring head office's chain data into the till: chain items (with the store's
    /// assortment), discount groups and temporary prices.
    /// </summary>
    [Collection("till")]
    public class ChainJobTests
    {
        /// <summary>A chain department in the till's region, with its name and 25 % VAT; no action makes one.</summary>
        internal static int ChainDepartment(Till till, string name)
        {
            // The INSERT and the SELECT run in one batch, so scope_identity returns the id of this
            // new varugrupperregion row.
            int id = Pos.Hk("INSERT INTO varugrupperregion (regionid, konto, ikonto, fkonto, vmb, spcskonto, forsaljning, moms) VALUES (@r, '3010', '3011', '3012', 0, '3013', 0, 1); " +
                            "SELECT CAST(scope_identity() AS int)", "@r", till.RegionId).Value;
            // Adds the department's name in the region, its VAT (momsid 1, which the first test
            // below expects to see in the till as "25"), and its membership in the region.
            Pos.Hk("INSERT INTO BenamningVarugrupperRegion (VarugruppRegionId, RegionId, Benamning) VALUES (@c, @r, @n); " +
                   "INSERT INTO varugrupperregionmoms (varugruppregionid, momsid, RegionId) VALUES (@c, @m, @r); " +
                   "INSERT INTO region_varugrupperregion (regionid, varugrupperregionid) VALUES (@r, @c); SELECT 0",
                "@c", id, "@r", till.RegionId, "@n", name, "@m", 1);
            return id;
        }

        /// <summary>
        /// Builds one element of the ChainItems/Post body. An id of -1 is used for a new item,
        /// while the first test posts again with the real id to update it. The bar code is "7300"
        /// plus the item number, and the buy price is half the sell price (12 gives 6). The update
        /// schedule for the store is set a minute before now.
        /// </summary>
        private static object ChainItem(Till till, int id, int department, string number, string description, string extra1, decimal price) => new
        {
            Id = id, ItemNumber = number, BarCode = "7300" + number, CatalogNumber = "KAT", Extra1 = extra1,
            ChainDepartment = new { Id = department }, Unit = new { Id = 1 },
            ChainItemDescriptions = new[] { new { RegionId = till.RegionId, Description = description } },
            ChainItemPrices = new[] { new { RegionId = till.RegionId, BuyPrice = price / 2, Sellprice = price } },
            ChainItemUpdateSchedules = new[] { new { StoreId = till.StoreId, UpdateTime = DateTime.UtcNow.AddMinutes(-1) } }
        };

        /// <summary>A new chain item posted as the web office posts it; its id.</summary>
        private static int PostChainItem(Till till, int department, string number, string description, decimal price)
        {
            // The assertion stops the test here if the post fails, before the id lookup.
            Assert.Equal(HttpStatusCode.OK, Pos.HkPost("ChainItems/Post", new[] { ChainItem(till, -1, department, number, description, "", price) }).StatusCode);
            // The lookup is by item number, which the callers make unique with Pos.Unique.
            return Pos.Hk("SELECT id FROM artiklarregion WHERE artikelnr = @a", "@a", number).Value;
        }

        private static List<JObject> Fetch(string resource)
        {
            var response = Pos.HkGet(resource);
            // Any answer other than OK is read as an empty list. The Empty and DoesNotContain
            // checks built on Fetch treat such an answer the same as "nothing offered".
            return response.StatusCode == HttpStatusCode.OK ? Pos.Read<List<JObject>>(response) : new List<JObject>();
        }

        /// <summary>
        /// A query-string suffix asking for everything since DateTime.MinValue. It is formatted as
        /// "0001-01-01 00:00:00" and URL-escaped, so every item still pending counts.
        /// </summary>
        private static string Since => "&lastUpdate=" + Uri.EscapeDataString(DateTime.MinValue.ToString("yyyy-MM-dd HH:mm:ss"));

        [Fact]
        public void ChainItemsComeIntoTheTillWithinTheStoresAssortment()
        {
            Till.ClearTill();
            var till = Till.Create();
            int u = Pos.Unique;
            int department = ChainDepartment(till, "Kedjefrukt " + u);
            // Sets every ignore attribute to false before the posts. The second sync below expects
            // the changed description and price to reach the till.
            Pos.HkPost("ChainItems/PostIgnoreAttribute", new { Description = false, Barcode = false, CatalogueNo = false, Supplier = false, BuyPrice = false, ExtraFields = false, IgnoreExisting = false });
            var post = Pos.HkPost("ChainItems/Post", new[]
            {
                ChainItem(till, -1, department, "KA" + u, "Kedjeäpple", "S1", 12m),
                ChainItem(till, -1, department, "KB" + u, "Kedjepäron", "X9", 20m)
            });
            // Both items are posted in one request with id -1, as new chain items.
            Assert.Equal(HttpStatusCode.OK, post.StatusCode);

            // No assortment: every item comes into the till, with its department.
            till.Sync("SyncChainItems");
            // The join with vargrupp shows that each item came with its chain department, named as
            // at head office and with VAT 25.
            var items = Pos.TillRows("SELECT k.ArtikelNr, k.VaruBeskrivning, k.Pris, k.Frifalt1, k.MomsKod, v.Text, v.Moms FROM konfektyr k JOIN vargrupp v ON k.Varugrupp = v.GruppID ORDER BY k.ArtikelNr");
            Assert.Equal(new[] { "KA" + u, "KB" + u }, items.Select(i => (string)i["ArtikelNr"]));
            Assert.Equal("Kedjeäpple", items[0]["VaruBeskrivning"]);
            Assert.Equal(12m, Convert.ToDecimal(items[0]["Pris"]));
            Assert.Equal("Kedjefrukt " + u, items[0]["Text"]);
            Assert.Equal("25", items[0]["Moms"]);
            // Exactly one vargrupp row has that name, so the two items share one department in the
            // till rather than creating two.
            Assert.Equal(1, Pos.Till("SELECT COUNT(*) FROM vargrupp WHERE Text = @t", "@t", "Kedjefrukt " + u));

            // The till checked the items in: head office no longer offers them.
            for (int i = 0; i < 50 && Fetch("chainitems/get/?storeId=" + till.StoreId + Since).Any(); i++) Thread.Sleep(100);
            Assert.Empty(Fetch("chainitems/get/?storeId=" + till.StoreId + Since));

            // With an assortment, an item outside it is taken out of the till; one inside is updated.
            int assortment = Pos.Hk("INSERT INTO sortiment (sortimentkod) VALUES ('S1'); SELECT CAST(scope_identity() AS int)").Value;
            // Linking the store to S1 gives it an assortment, which the second sync is expected to
            // apply.
            Pos.Hk("INSERT INTO butikregister_sortiment (butikregisterid, sortimentid) VALUES (@s, @a); SELECT 0", "@s", till.StoreId, "@a", assortment);
            int idA = Pos.Hk("SELECT id FROM artiklarregion WHERE artikelnr = @a", "@a", "KA" + u).Value;
            int idB = Pos.Hk("SELECT id FROM artiklarregion WHERE artikelnr = @a", "@a", "KB" + u).Value;
            // Both items are posted again with their real ids, so they are updated. The apple gets
            // a new description and the price 14.
            Pos.HkPost("ChainItems/Post", new[]
            {
                ChainItem(till, idA, department, "KA" + u, "Kedjeäpple röd", "S1", 14m),
                ChainItem(till, idB, department, "KB" + u, "Kedjepäron", "X9", 20m)
            });
            till.Sync("SyncChainItems");
            items = Pos.TillRows("SELECT ArtikelNr, VaruBeskrivning, Pris, MomsKod FROM konfektyr ORDER BY ArtikelNr");
            // Both rows are still in konfektyr. The apple, inside the assortment, has MomsKod 0
            // and the new text and price. The pear, outside it, has MomsKod -1.
            Assert.Equal(2, items.Count);
            Assert.Equal("Kedjeäpple röd", items[0]["VaruBeskrivning"]);
            Assert.Equal(14m, Convert.ToDecimal(items[0]["Pris"]));
            Assert.Equal(0, Convert.ToInt32(items[0]["MomsKod"]));
            Assert.Equal(-1, Convert.ToInt32(items[1]["MomsKod"]));
        }

        [Fact]
        public void DiscountGroupsComeIntoTheTillAndGoWhenDeleted()
        {
            Till.ClearTill();
            var till = Till.Create();
            int u = Pos.Unique;
            string departmentName = "Hjälmar " + u;
            int department = ChainDepartment(till, departmentName);
            string itemNumber = "DG" + u;
            int item = PostChainItem(till, department, itemNumber, "Hjälm", 600m);
            // Made in the web office for the chain department, then saved again with the item.
            string name = "Tre för två " + u;
            // Builds the body for both DiscountGroups posts. Id 0 with no items creates the group;
            // its real id with the item list saves it again. AmountFrom 3 with CheapestForFree is
            // expected in the till as Antal 3 and Rabatt -1.
            Func<int, int[], object> discountGroup = (id, items) => new
            {
                Id = id, Name = name, AmountFrom = 3, CheapestForFree = true, ValidFrom = new DateTime(2030, 1, 1),
                ChainDepartmentId = department, ChainItemIds = items, StoreIds = new[] { till.StoreId }
            };
            // Creating the group answers Created. Saving the existing group again, on the next
            // line, answers OK.
            Assert.Equal(HttpStatusCode.Created, Pos.HkPost("DiscountGroups", discountGroup(0, new int[0])).StatusCode);
            int group = Pos.Hk("SELECT id FROM rabattgrupper WHERE benamning = @n", "@n", name).Value;
            Assert.Equal(HttpStatusCode.OK, Pos.HkPost("DiscountGroups", discountGroup(group, new[] { item })).StatusCode);
            // The till has the item already.
            PosData.Item(5001, itemNumber, "Hjälm", -1, -1, 300m, 600m);

            till.Sync("SyncDiscountGroups");

            // The chain department came into the till first; the group refers to it and its item.
            int tillGroup = Pos.Till("SELECT GruppID FROM vargrupp WHERE Text = @t", "@t", departmentName).Value;
            var row = Pos.TillRows("SELECT * FROM rabattgrupp WHERE Benamning = @n", "@n", name).Single();
            Assert.Equal(3, Convert.ToInt32(row["Antal"]));
            Assert.Equal(-1m, Convert.ToDecimal(row["Rabatt"]));
            // FranDatum is held as text and may carry padding, hence the Trim.
            Assert.Equal("2030-01-01", ((string)row["FranDatum"]).Trim());
            Assert.Equal(tillGroup, Convert.ToInt32(row["Varugrupp"]));
            var child = Pos.TillRows("SELECT * FROM rabattgruppchild WHERE lopnrgrupp = @l", "@l", Convert.ToInt32(row["LopNr"])).Single();
            Assert.Equal("5001", ((string)child["Varukod"]).Trim());
            // The till's rgrupp counter equals the group's LopNr, so the new group took the latest
            // number.
            Assert.Equal(Convert.ToInt32(row["LopNr"]), Pos.Till("SELECT Tal FROM LopNr WHERE Typ = 'rgrupp'"));
            // Confirmed: head office does not offer it again.
            Assert.DoesNotContain(Fetch("DiscountGroups/GetForStore/?storeId=" + till.StoreId), g => (int)g["Id"] == group);
            // The job records when it ran in the till's settings, as the booking jobs do.
            Assert.True((DateTime.UtcNow - till.Settings().LastDiscountGroupSync).TotalMinutes < 5);

            // Deleted at head office: it goes from the till.
            Assert.Equal(HttpStatusCode.OK, Pos.HkDelete("DiscountGroups/" + group).StatusCode);
            till.Sync("SyncDiscountGroups");
            Assert.Equal(0, Pos.Till("SELECT COUNT(*) FROM rabattgrupp WHERE Benamning = @n", "@n", name));
            // The count covers the whole rabattgruppchild table, so the group's only item row went
            // with it.
            Assert.Equal(0, Pos.Till("SELECT COUNT(*) FROM rabattgruppchild"));
            // Once deleted, the group is still not offered to the store.
            Assert.DoesNotContain(Fetch("DiscountGroups/GetForStore/?storeId=" + till.StoreId), g => (int)g["Id"] == group);
        }

        [Fact]
        public void TemporaryPricesComeIntoTheTillAndAreRemovedFromIt()
        {
            Till.ClearTill();
            var till = Till.Create();
            int u = Pos.Unique;
            int department = ChainDepartment(till, "Cyklar " + u);
            string itemNumber = "TP" + u;
            int item = PostChainItem(till, department, itemNumber, "Cykel", 5990m);
            // The till's item 6001 shares the chain item's number. The price below is expected
            // under code 6001.
            PosData.Item(6001, itemNumber, "Cykel", -1, -1, 3000m, 5990m);
            // Only Monday and Saturday are set, and TimeTo is empty. DateFrom combined with
            // TimeFrom 08:30 should become FranDatum 2030-01-01 08:30 in the till.
            var set = Pos.HkPost("TemporaryPrice", new
            {
                Id = 0, ChainItem = new { Id = item }, DateFrom = new DateTime(2030, 1, 1), DateTo = new DateTime(2030, 1, 31),
                TimeFrom = "08:30", TimeTo = "", Price = 4990m, Text = "Kampanj", Monday = true, Saturday = true,
                TemporaryPriceStores = new[] { new { StoreId = till.StoreId } }
            });
            Assert.Equal(HttpStatusCode.OK, set.StatusCode);
            int id = Pos.Hk("SELECT id FROM tillfalligtpris WHERE artiklarregionid = @a", "@a", item).Value;

            till.Sync("SyncTemporaryPrices");
            var price = Pos.TillRows("SELECT * FROM TillfalligtPris").Single();
            Assert.Equal("6001", ((string)price["VaruKod"]).Trim());
            Assert.Equal(4990m, Convert.ToDecimal(price["Pris"]));
            Assert.Equal(new DateTime(2030, 1, 1, 8, 30, 0), Convert.ToDateTime(price["FranDatum"]));
            // Weekday flags arrive as "J" for a set day and "N" for any other, as Sondag shows.
            Assert.Equal("J", price["Mandag"]);
            Assert.Equal("N", price["Sondag"]);
            // The till's LopNr for this price is what head office should hold as wellavexid once
            // hamtad is set, which is checked next.
            int lopNr = Convert.ToInt32(price["LopNr"]);
            // Checked in with the till's number for the price.
            Assert.Equal(lopNr, Pos.Hk("SELECT wellavexid FROM tillfalligtpris_butikregister WHERE tillfalligtprisid = @p AND butikregisterid = @s AND hamtad IS NOT NULL", "@p", id, "@s", till.StoreId));

            // Removed at head office, which offers it to the till again: the till's price goes.
            Assert.Equal(HttpStatusCode.OK, Pos.HkDelete("TemporaryPrice/" + id).StatusCode);
            // After the delete, the till's row goes. Head office's store link still has hamtad set
            // (count 1), so the removal was picked up as well.
            till.Sync("SyncTemporaryPrices");
            Assert.Equal(0, Pos.Till("SELECT COUNT(*) FROM TillfalligtPris"));
            Assert.Equal(1, Pos.Hk("SELECT COUNT(*) FROM tillfalligtpris_butikregister WHERE tillfalligtprisid = @p AND hamtad IS NOT NULL", "@p", id));
        }
    }
}
