/*
 * Tests for the store endpoints: licence keys, reading and filtering stores, heartbeats, till
 * client settings and error reports. TestStore.Create builds each store's rows through SQL and one
 * Region/Post call, and returns the ids the tests then pass to the HTTP endpoints. Each test signs
 * in through Api.SignedIn and checks both the HTTP status and the database rows that result. The
 * error report test is the only one that uses an Api that has not signed in.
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
    /// A store at head office: its currency and country made directly in FENNENOR (no action makes
    /// them), its region through Region/Post, then the store (on UTC, as the booking tests need)
    /// and its default storage spot, which no action makes either.
    /// </summary>
    public class TestStore
    {
        /// <summary>
        /// Create fills these ids, and the tests use them to build query strings, request bodies
        /// and SQL checks.
        /// </summary>
        public int Id, RegionId, LandId, CurrencyId;
        public string Name, OrgNumber;

        /// <summary>
        /// Inserts a new currency row of type SEK on every call and returns its identity, so each
        /// store and each user test has a currency of its own.
        /// </summary>
        public static int Currency() =>
            Api.Scalar("INSERT INTO valutor (typ) VALUES ('SEK'); SELECT CAST(scope_identity() AS int)").Value;

        /// <summary>
        /// Steps must run in this order because each row needs the id from the one before it:
        /// currency, then country, then region, then store, then storage spot.
        /// </summary>
        public static TestStore Create(string name = null)
        {
            // One Unique value is reused for the name, org number, country, region, licence key
            // and customer number, so the rows of one store carry the same suffix.
            int u = Api.Unique;
            var s = new TestStore { Name = name ?? "Butik " + u, OrgNumber = "556" + u, CurrencyId = Currency() };
            // The country points at the currency just made; the store read test later finds that
            // currency's type, SEK, through Region.Country.Currency.
            s.LandId = Api.Scalar("INSERT INTO land (land, valuta) VALUES (@n, @v); SELECT CAST(scope_identity() AS int)", "@n", "Sverige " + u, "@v", s.CurrencyId).Value;
            using (var api = Api.SignedIn())
                api.Post("Region/Post", new[] { new { Id = -1, RegionDescription = "Region " + u, Country = new { Id = s.LandId } } });
            // The region is read back by its country instead of from the Region/Post response; the
            // lookup finds it because the country was made in this same call.
            s.RegionId = Api.Scalar("SELECT id FROM region WHERE land = @l", "@l", s.LandId).Value;
            s.Id = Api.Scalar("INSERT INTO butikregister (regionid, namn, orgnummer, adress, ort, postnr, licensnyckel, kortnamn, kundnummer, TimeZoneOffset, TimeZoneId, TimeZoneDSTEnabled) " +
                              "VALUES (@r, @n, @o, 'Storgatan 1', 'Lund', '22100', @k, 'B1', @kn, 0, 'UTC', 0); SELECT CAST(scope_identity() AS int)",
                "@r", s.RegionId, "@n", s.Name, "@o", s.OrgNumber, "@k", "no-key-" + u, "@kn", "K" + u).Value;
            // The trailing SELECT 0 gives Scalar a row to read, and its result is ignored;
            // standard = 1 marks this as the store's default storage spot.
            Api.Scalar("INSERT INTO lagerplatser ([benämning], kundregisterid, standard) VALUES ('Butiken', @s, 1); SELECT 0", "@s", s.Id);
            return s;
        }
    }

    public class StoreTests
    {
        [Fact]
        public void StoreLicenceKeyIsIssuedAndUnknownOrUndecryptableKeysAreRefused()
        {
            var store = TestStore.Create();
            using (var api = Api.SignedIn())
            {
                // Posting the org number with a token returns the issued key as a JSON string, and
                // the next lines check that it decodes as base64.
                var issued = api.Post("StoreAuthentication", new { OrgNumber = store.OrgNumber, Token = "t" + Api.Unique });
                Assert.Equal(HttpStatusCode.OK, issued.StatusCode);
                string key = Api.Read<string>(issued);
                Assert.NotEmpty(Convert.FromBase64String(key));

                // The store exists with that org number but holds another key: no store comes back,
                // and the till's call (six parameters) logs the refusal.
                var refused = api.Get("StoreAuthentication/?licensekey=" + Uri.EscapeDataString(key) +
                    "&version=1.0.2.6&timeZoneOffset=60&timeZoneId=" + Uri.EscapeDataString("W. Europe Standard Time") +
                    "&timeZoneDSTEnabled=true&externalIPAddress=10.0.0.1");
                Assert.Equal(HttpStatusCode.OK, refused.StatusCode);
                Assert.Equal("null", TillData.Text(refused));
                // Exactly one errorlog row matches, found by the org number followed by a comma,
                // which shows the refused call was logged once.
                Assert.Equal(1, Api.Scalar("SELECT COUNT(*) FROM errorlog WHERE message LIKE @m", "@m", "%OrgNumber: " + store.OrgNumber + ",%"));
                // The short call with only licensekey is refused too, but it is not counted again
                // in errorlog.
                Assert.Equal("null", TillData.Text(api.Get("StoreAuthentication/?licensekey=" + Uri.EscapeDataString(key))));
                // A refused key leaves inloggad null, so the store is not stamped as logged in.
                Assert.Null(Api.Scalar("SELECT id FROM butikregister WHERE id = @s AND inloggad IS NOT NULL", "@s", store.Id));

                // A key that does not decrypt fails, in the store check and in License.
                Assert.Equal(HttpStatusCode.InternalServerError, api.Get("StoreAuthentication/?licensekey=" + Uri.EscapeDataString("AAAAAAAAAAA=")).StatusCode);
                // A key that is not base64 at all also gives 500, even when version and time zone
                // are sent.
                Assert.Equal(HttpStatusCode.InternalServerError, api.Get("StoreAuthentication/?licensekey=not-a-key&version=1&timeZoneOffset=0").StatusCode);
                Assert.Equal(HttpStatusCode.InternalServerError, api.Get("License/?licensekey=" + Uri.EscapeDataString("AAAAAAA=")).StatusCode);
            }
        }

        [Fact]
        public void StoresAreListedReadAndFilteredByRightsAndByRegion()
        {
            var a = TestStore.Create("A " + Api.Unique);
            var b = TestStore.Create("B " + Api.Unique);
            using (var api = Api.SignedIn())
            {
                // The category is given to store a only, so the single read below can check
                // StoreCategories[0].
                api.Post("StoreCategories", new { Name = "Centrum", StoreIds = new[] { a.Id } });
                Assert.Equal(a.Name, (string)Api.Read<JArray>(api.Get("Store")).Single(s => (int)s["Id"] == a.Id)["Name"]);

                var one = api.Get("Store/Get?storeId=" + a.Id);
                Assert.Equal(HttpStatusCode.OK, one.StatusCode);
                var read = Api.Read<JArray>(one).Single();
                Assert.Equal(a.OrgNumber, (string)read["OrgNumber"]);
                Assert.Equal(a.RegionId, (int)read["Region"]["Id"]);
                Assert.Equal(a.LandId, (int)read["Region"]["Country"]["Id"]);
                Assert.Equal("SEK", (string)read["Region"]["Country"]["Currency"]["Type"]);
                Assert.Equal("Centrum", (string)read["StoreCategories"][0]["Name"]);
                // An id 100000 above a real store finds nothing and comes back as 200 with the
                // body "null", not as 404.
                Assert.Equal("null", TillData.Text(api.Get("Store/Get?storeId=" + (a.Id + 100000))));

                var byRights = Api.Read<JArray>(api.Post("Store/PostWithFilterGetStores", new { StoreRights = new[] { b.Id, a.Id } }));
                // The rights are sent as b then a but come back as a then b, so the result does
                // not keep the order sent; a was created first.
                Assert.Equal(new[] { a.Id, b.Id }, byRights.Select(s => (int)s["Id"]));

                // Both filters apply together: of stores a and b, only a lies in a's region.
                var byRegion = Api.Read<JArray>(api.Post("Store/PostWithFilter", new { RegionIDs = new[] { a.RegionId }, StoreIDs = new[] { a.Id, b.Id } }));
                Assert.Equal(a.Id, (int)byRegion.Single()["Id"]);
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
                // An offset of 120 is saved as 120 in TimeZoneOffset, and the same call sets
                // inloggad, since the check selects only a row where it is not null.
                Assert.Equal(HttpStatusCode.NoContent, api.Get("Store/Heartbeat?storeId=" + store.Id + "&timeZoneOffset=120").StatusCode);
                Assert.Equal(120, Api.Scalar("SELECT CAST(TimeZoneOffset AS int) FROM butikregister WHERE id = @s AND inloggad IS NOT NULL", "@s", store.Id));

                // Clears inloggad so the next heartbeat, sent without timeZoneOffset, has to set
                // it again on its own.
                Api.Scalar("UPDATE butikregister SET inloggad = NULL WHERE id = @s; SELECT 0", "@s", store.Id);
                Assert.Equal(HttpStatusCode.NoContent, api.Get("Store/Heartbeat?storeId=" + store.Id).StatusCode);
                Assert.Equal(store.Id, Api.Scalar("SELECT id FROM butikregister WHERE id = @s AND inloggad IS NOT NULL", "@s", store.Id));

                // Unlike Store/Get, an unknown store here gives 404.
                Assert.Equal(HttpStatusCode.NotFound, api.Get("Store/Heartbeat?storeId=" + (store.Id + 100000) + "&timeZoneOffset=60").StatusCode);
            }
        }

        [Fact]
        public void ClientSettingsAreSavedFetchedByKeyAndDeleted()
        {
            string key = "licence-" + Api.Unique;
            using (var api = Api.SignedIn())
            {
                // Before anything is posted, an unknown licence key gives 404.
                Assert.Equal(HttpStatusCode.NotFound, api.Get("clientsettings/GetByLicenseKey/?licensekey=" + key).StatusCode);

                var settings = new Dictionary<string, object>
                {
                    ["LicenseKey"] = key, ["Server"] = "127.0.0.1", ["Catalog"] = "PCKassa", ["Password"] = "pos-secret",
                    ["PcKassaDir"] = @"C:\PCKassa", ["LoggingEnabled"] = true, ["FullSyncDayInterval"] = 14,
                    ["chainItemsTimer"] = 7, ["LastFullItemSync"] = new DateTime(2020, 5, 1, 0, 0, 0, DateTimeKind.Utc)
                };
                // The first post for a key creates the row and gives 201; the second post further
                // down updates it and gives 200.
                Assert.Equal(HttpStatusCode.Created, api.Post("clientsettings/post", settings).StatusCode);

                var got = api.Get("clientsettings/GetByLicenseKey/?licensekey=" + key);
                Assert.Equal(HttpStatusCode.OK, got.StatusCode);
                var cs = Api.Read<JObject>(got);
                Assert.Equal("pos-secret", (string)cs["Password"]);
                // The API returns the password in plain text, yet no row holds it in plain text,
                // so it is stored in another form.
                Assert.Equal(0, Api.Scalar("SELECT COUNT(*) FROM butikclientsettings WHERE LicenseKey = @k AND Password = 'pos-secret'", "@k", key));
                Assert.Equal(7, (int)cs["chainItemsTimer"]);
                // heartBeatTimer was never sent, so 15 is the value the API fills in; in the same
                // way LastPartialItemSync comes back in 1980 until a value is posted.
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
                // Once the row is gone, a second delete finds nothing and gives 404.
                Assert.Equal(HttpStatusCode.NotFound, api.Delete("clientsettings?licensekey=" + key).StatusCode);
            }
        }

        [Fact]
        public void AnErrorReportIsStoredWithoutSignIn()
        {
            string message = "till error " + Api.Unique;
            using (var anonymous = new Api())
            {
                // StoreID 7 is sent without making a store, and the check below reads 7 back from
                // errorlog.
                var r = anonymous.Post("ErrorLog/Post", new { StoreID = 7, Message = message, Exception = "System.Exception", StackTrace = "at X", DateLogged = DateTime.UtcNow });
                Assert.Equal(HttpStatusCode.OK, r.StatusCode);
            }
            Assert.Equal(7, Api.Scalar("SELECT storeid FROM errorlog WHERE message = @m AND exception = 'System.Exception'", "@m", message));
        }
    }
}
