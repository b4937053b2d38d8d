using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRILEVIO.Tests
{
    /// <summary>Delivery notes for the tills through the running host, as SyncDeliveryNotes fetches them.</summary>
    public class DeliveryTests
    {
        [Fact]
        public void StoreFetchesItsOpenDeliveryNotesAndMarksThemDelivered()
        {
            // No action makes delivery notes, chain departments or chain suppliers: they are made
            // directly in FENNENOR.
            var shop = TestStore.Create();
            int store = shop.Id;
            int bikes = PriceData.ChainDepartment(shop.RegionId, "City"), parts = PriceData.ChainDepartment(shop.RegionId, "Parts");
            int unit = Api.Scalar("INSERT INTO enheter (typ) VALUES ('Cykel'); SELECT CAST(scope_identity() AS int)").Value;
            int supplier = Api.Scalar("INSERT INTO leverantorerregion (nummer, namn, valuta) VALUES ('L1', 'Crescent', @v); SELECT CAST(scope_identity() AS int)", "@v", shop.CurrencyId).Value;

            string number = "F" + Api.Unique;
            int note = Note(store, number, null);
            int bikeRow = Row(note, bikes, supplier, unit, "C-100", "Crescent Elis", 2m, 4500m, 8990m);
            Row(note, parts, supplier, unit, "P-7", "Ringklocka", 5m, null, 99m);
            foreach (var frame in new[] { "WCR1001", "WCR1002" })
                Api.Scalar("INSERT INTO butikleverantorsbestallningraderunik (butikleverantorsbestallningarraderid, ramnummer, forsakringsnummer, serienummer, nyckelnummer, farg, marke, model, typ, nyckelbricka) VALUES (@r, @f, 'F1', 'S1', 'N1', 'Blå', 'Crescent', 'Elis', 'Dam', 'B1'); SELECT 0",
                    "@r", bikeRow, "@f", frame);
            Note(store, "F-fetched", DateTime.UtcNow.AddDays(-1));

            using (var api = new Api())
            {
                var response = api.Get("Delivery/?storeid=" + store);
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                var delivery = Assert.Single(Api.Read<JArray>(response));
                Assert.Equal(note, (int)delivery["Id"]);
                Assert.Equal(number, (string)delivery["DeliveryNumber"]);
                var articles = delivery["Articles"].OrderBy(a => (string)a["ArticleNumber"]).ToList();
                Assert.Equal(new[] { "C-100", "P-7" }, articles.Select(a => (string)a["ArticleNumber"]));
                Assert.Equal("City", (string)articles[0]["Department"]);
                Assert.Equal(2m, (decimal)articles[0]["Quantity"]);
                Assert.Equal(4500m, (decimal)articles[0]["ResellerPrice"]);
                Assert.Equal(8990m, (decimal)articles[0]["CustomerPrice"]);
                Assert.Equal(new[] { "WCR1001", "WCR1002" }, articles[0]["UniqueInfos"].Select(u => (string)u["FrameNumber"]).OrderBy(f => f));
                Assert.Equal("Blå", (string)articles[0]["UniqueInfos"][0]["Color"]);
                Assert.Equal(0m, (decimal)articles[1]["ResellerPrice"]);
                Assert.Empty(articles[1]["UniqueInfos"]);

                Assert.Equal(HttpStatusCode.OK, api.Get("Delivery/MarkDeliveryOk/?deliveryId=" + note).StatusCode);
                Assert.Empty(Api.Read<JArray>(api.Get("Delivery/?storeid=" + store)));

                var unknown = api.Get("Delivery/MarkDeliveryOk/?deliveryId=" + (note + 100000));
                Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
                Assert.Contains("Delivery note with id " + (note + 100000) + " not found.", unknown.Content.ReadAsStringAsync().Result);
                Assert.Equal(HttpStatusCode.NotFound, api.Get("Delivery/?storeid=" + (store + 100000)).StatusCode);
            }
        }

        private static int Note(int store, string number, DateTime? fetched)
        {
            return Api.Scalar("INSERT INTO butikleverantorsbestallning (butiksid, leveransnummer, hamtadtid, skapadtid) VALUES (@s, @n, @h, @c); SELECT CAST(scope_identity() AS int)",
                "@s", store, "@n", number, "@h", fetched, "@c", DateTime.UtcNow).Value;
        }

        private static int Row(int note, int department, int supplier, int unit, string number, string name, decimal quantity, decimal? buy, decimal sell)
        {
            return Api.Scalar("INSERT INTO butikleverantorsbestallningrader (butikleverantorsbestallningid, varugrupperregionid, leverantorerregionid, enheterid, artikelnummer, benamning, inpris, utpris, streckkod, antal) VALUES (@b, @v, @l, @e, @a, @n, @i, @u, '7350000000001', @q); SELECT CAST(scope_identity() AS int)",
                "@b", note, "@v", department, "@l", supplier, "@e", unit, "@a", number, "@n", name, "@i", buy, "@u", sell, "@q", quantity).Value;
        }
    }
}
