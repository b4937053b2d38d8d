using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRILEVIO.Tests
{
    /// <summary>
    /// Head-office rows a store needs, made directly in FENNENOR: a currency, a country, a region,
    /// the store and its default storage spot.
    /// </summary>
    public class TestStore
    {
        public int Id, RegionId, LandId, CurrencyId, StorageSpotId;
        public string Name, OrgNumber;

        public static TestStore Create(string name = null)
        {
            int u = Api.Unique;
            var s = new TestStore { Name = name ?? "Butik " + u, OrgNumber = "556" + u };
            s.CurrencyId = Api.Scalar("INSERT INTO valutor (typ) VALUES (@t); SELECT CAST(scope_identity() AS int)", "@t", "SEK").Value;
            s.LandId = Api.Scalar("INSERT INTO land (land, valuta) VALUES (@n, @v); SELECT CAST(scope_identity() AS int)", "@n", "Sverige " + u, "@v", s.CurrencyId).Value;
            s.RegionId = Api.Scalar("INSERT INTO region (kedjeid, namn, region, land) VALUES (1, @n, @d, @l); SELECT CAST(scope_identity() AS int)",
                "@n", "Sverige " + u, "@d", "Region " + u, "@l", s.LandId).Value;
            s.Id = Api.Scalar("INSERT INTO butikregister (regionid, namn, orgnummer, adress, ort, postnr, licensnyckel, kortnamn, kundnummer) " +
                              "VALUES (@r, @n, @o, 'Storgatan 1', 'Lund', '22100', @k, 'B1', @kn); SELECT CAST(scope_identity() AS int)",
                "@r", s.RegionId, "@n", s.Name, "@o", s.OrgNumber, "@k", "no-key-" + u, "@kn", "K" + u).Value;
            s.StorageSpotId = Api.Scalar("INSERT INTO lagerplatser ([benämning], kundregisterid, standard) VALUES ('Butiken', @s, 1); SELECT CAST(scope_identity() AS int)",
                "@s", s.Id).Value;
            return s;
        }
    }

    public class StoreTests
    {
        private static string Body(System.Net.Http.HttpResponseMessage r) => r.Content.ReadAsStringAsync().Result;

        [Fact]
        public void StoreLicenceKeyIsIssuedAndUnknownOrUndecryptableKeysAreRefused()
        {
            var store = TestStore.Create();
            using (var api = Api.SignedIn())
            {
                var issued = api.Post("StoreAuthentication", new { OrgNumber = store.OrgNumber, Token = "t" + Api.Unique });
                Assert.Equal(HttpStatusCode.OK, issued.StatusCode);
                string key = Api.Read<string>(issued);
                Assert.NotEmpty(Convert.FromBase64String(key));
                Assert.NotEqual(key, Api.Read<string>(api.Post("StoreAuthentication", new { OrgNumber = store.OrgNumber + "9", Token = "t" })));

                // The store exists with that org number but holds another key: no store comes back,
                // and the till's call (six parameters) logs the refusal.
                var refused = api.Get("StoreAuthentication/?licensekey=" + Uri.EscapeDataString(key) +
                    "&version=1.0.2.6&timeZoneOffset=60&timeZoneId=" + Uri.EscapeDataString("W. Europe Standard Time") +
                    "&timeZoneDSTEnabled=true&externalIPAddress=10.0.0.1");
                Assert.Equal(HttpStatusCode.OK, refused.StatusCode);
                Assert.Equal("null", Body(refused));
                Assert.Equal(1, Api.Scalar("SELECT COUNT(*) FROM errorlog WHERE message LIKE @m", "@m", "%OrgNumber: " + store.OrgNumber + ",%"));
                Assert.Equal("null", Body(api.Get("StoreAuthentication/?licensekey=" + Uri.EscapeDataString(key))));
                Assert.Null(Api.Scalar("SELECT id FROM butikregister WHERE id = @s AND inloggad IS NOT NULL", "@s", store.Id));

                // A key that does not decrypt fails.
                Assert.Equal(HttpStatusCode.InternalServerError, api.Get("StoreAuthentication/?licensekey=" + Uri.EscapeDataString("AAAAAAAAAAA=")).StatusCode);
                Assert.Equal(HttpStatusCode.InternalServerError, api.Get("StoreAuthentication/?licensekey=not-a-key&version=1&timeZoneOffset=0").StatusCode);
            }
            using (var anonymous = new Api())
                Assert.Equal(HttpStatusCode.Unauthorized, anonymous.Post("StoreAuthentication", new { OrgNumber = "1", Token = "t" }).StatusCode);
        }

        [Fact]
        public void LicenseRefusesKeysThatDoNotDecrypt()
        {
            using (var api = Api.SignedIn())
            {
                Assert.Equal(HttpStatusCode.InternalServerError, api.Get("License/?licensekey=not-base64!").StatusCode);
                Assert.Equal(HttpStatusCode.InternalServerError, api.Get("License/?licensekey=" + Uri.EscapeDataString("AAAAAAA=")).StatusCode);
            }
            using (var anonymous = new Api())
                Assert.Equal(HttpStatusCode.Unauthorized, anonymous.Get("License/?licensekey=AAAAAAAAAAA=").StatusCode);
        }

        [Fact]
        public void StoresAreListedAndOneStoreIsRead()
        {
            var store = TestStore.Create();
            int category = Api.Scalar("INSERT INTO butikskategorier (namn, borttagen) VALUES ('Centrum', 0); SELECT CAST(scope_identity() AS int)").Value;
            Api.Scalar("INSERT INTO butikregister_butikskategorier (butikregisterid, butikskategorierid) VALUES (@s, @c); SELECT 0", "@s", store.Id, "@c", category);
            using (var api = Api.SignedIn())
            {
                var all = Api.Read<JArray>(api.Get("Store"));
                JToken listed = null;
                foreach (var s in all)
                    if ((int)s["Id"] == store.Id) listed = s;
                Assert.NotNull(listed);
                Assert.Equal(store.Name, (string)listed["Name"]);

                var one = api.Get("Store/Get?storeId=" + store.Id);
                Assert.Equal(HttpStatusCode.OK, one.StatusCode);
                var read = Api.Read<JArray>(one);
                Assert.Single(read);
                Assert.Equal(store.OrgNumber, (string)read[0]["OrgNumber"]);
                Assert.Equal(store.RegionId, (int)read[0]["Region"]["Id"]);
                Assert.Equal(store.LandId, (int)read[0]["Region"]["Country"]["Id"]);
                Assert.Equal("SEK", (string)read[0]["Region"]["Country"]["Currency"]["Type"]);
                Assert.Equal("Centrum", (string)read[0]["StoreCategories"][0]["Name"]);

                Assert.Equal("null", Body(api.Get("Store/Get?storeId=" + (store.Id + 100000))));
            }
        }

        [Fact]
        public void StoresAreFilteredByRightsAndByRegion()
        {
            var a = TestStore.Create("A " + Api.Unique);
            var b = TestStore.Create("B " + Api.Unique);
            using (var api = Api.SignedIn())
            {
                var byRights = Api.Read<JArray>(api.Post("Store/PostWithFilterGetStores", new { StoreRights = new[] { b.Id, a.Id } }));
                Assert.Equal(new[] { a.Id, b.Id }, new[] { (int)byRights[0]["Id"], (int)byRights[1]["Id"] });

                var byRegion = Api.Read<JArray>(api.Post("Store/PostWithFilter", new { RegionIDs = new[] { a.RegionId }, StoreIDs = new[] { a.Id, b.Id } }));
                Assert.Single(byRegion);
                Assert.Equal(a.Id, (int)byRegion[0]["Id"]);

                // Region of a with store b only: nothing matches.
                Assert.Equal(HttpStatusCode.NotFound, api.Post("Store/PostWithFilter", new { RegionIDs = new[] { a.RegionId }, StoreIDs = new[] { b.Id } }).StatusCode);
            }
        }

        [Fact]
        public void HeartbeatStampsTheStore()
        {
            var store = TestStore.Create();
            using (var api = Api.SignedIn())
            {
                Assert.Equal(HttpStatusCode.NoContent, api.Get("Store/Heartbeat?storeId=" + store.Id + "&timeZoneOffset=120").StatusCode);
                Assert.Equal(120, Api.Scalar("SELECT CAST(TimeZoneOffset AS int) FROM butikregister WHERE id = @s AND inloggad IS NOT NULL", "@s", store.Id));

                Api.Scalar("UPDATE butikregister SET inloggad = NULL WHERE id = @s; SELECT 0", "@s", store.Id);
                Assert.Equal(HttpStatusCode.NoContent, api.Get("Store/Heartbeat?storeId=" + store.Id).StatusCode);
                Assert.Equal(store.Id, Api.Scalar("SELECT id FROM butikregister WHERE id = @s AND inloggad IS NOT NULL", "@s", store.Id));

                Assert.Equal(HttpStatusCode.NotFound, api.Get("Store/Heartbeat?storeId=" + (store.Id + 100000) + "&timeZoneOffset=60").StatusCode);
            }
        }

        [Fact]
        public void ClientSettingsAreSavedFetchedByKeyAndDeleted()
        {
            string key = "licence-" + Api.Unique;
            using (var api = Api.SignedIn())
            {
                Assert.Equal(HttpStatusCode.NotFound, api.Get("clientsettings/GetByLicenseKey/?licensekey=" + key).StatusCode);

                var settings = new Dictionary<string, object>
                {
                    ["LicenseKey"] = key, ["Server"] = "127.0.0.1", ["Catalog"] = "PCKassa", ["Password"] = "pos-secret",
                    ["PcKassaDir"] = @"C:\PCKassa", ["LoggingEnabled"] = true, ["FullSyncDayInterval"] = 14,
                    ["chainItemsTimer"] = 7, ["LastFullItemSync"] = new DateTime(2020, 5, 1, 0, 0, 0, DateTimeKind.Utc)
                };
                Assert.Equal(HttpStatusCode.Created, api.Post("clientsettings/post", settings).StatusCode);

                var got = api.Get("clientsettings/GetByLicenseKey/?licensekey=" + key);
                Assert.Equal(HttpStatusCode.OK, got.StatusCode);
                var cs = Api.Read<JObject>(got);
                Assert.Equal("pos-secret", (string)cs["Password"]);
                Assert.Equal(0, Api.Scalar("SELECT COUNT(*) FROM butikclientsettings WHERE LicenseKey = @k AND Password = 'pos-secret'", "@k", key));
                Assert.Equal(7, (int)cs["chainItemsTimer"]);
                Assert.Equal(15, (int)cs["heartBeatTimer"]);
                Assert.Equal(2020, ((DateTime)cs["LastFullItemSync"]).Year);
                Assert.Equal(1980, ((DateTime)cs["LastPartialItemSync"]).Year);

                // The till posts again: the folder and the sync times change.
                settings["PcKassaDir"] = @"D:\Kassa";
                settings["LastPartialItemSync"] = new DateTime(2021, 3, 2, 0, 0, 0, DateTimeKind.Utc);
                Assert.Equal(HttpStatusCode.OK, api.Post("clientsettings/post", settings).StatusCode);
                cs = Api.Read<JObject>(api.Get("clientsettings/GetByLicenseKey/?licensekey=" + key));
                Assert.Equal(@"D:\Kassa", (string)cs["PcKassaDir"]);
                Assert.Equal(2021, ((DateTime)cs["LastPartialItemSync"]).Year);

                Assert.Equal(HttpStatusCode.OK, api.Delete("clientsettings?licensekey=" + key).StatusCode);
                Assert.Equal(HttpStatusCode.NotFound, api.Get("clientsettings/GetByLicenseKey/?licensekey=" + key).StatusCode);
                Assert.Equal(HttpStatusCode.NotFound, api.Delete("clientsettings?licensekey=" + key).StatusCode);
            }
        }

        [Fact]
        public void AnErrorReportIsStoredWithoutSignIn()
        {
            string message = "till error " + Api.Unique;
            using (var anonymous = new Api())
            {
                var r = anonymous.Post("ErrorLog/Post", new { StoreID = 7, Message = message, Exception = "System.Exception", StackTrace = "at X", DateLogged = DateTime.UtcNow });
                Assert.Equal(HttpStatusCode.OK, r.StatusCode);
            }
            Assert.Equal(7, Api.Scalar("SELECT storeid FROM errorlog WHERE message = @m AND exception = 'System.Exception'", "@m", message));
        }
    }
}
