/*
 * Tests for user profiles, rights, store access, deletion and base currency, and then for
 * pick-list templates and schedules. The Api helper has no PUT, so SignedInClient signs in on its
 * own HttpClient and Put sends User updates through it. SignIn uses a fresh Api that is not signed
 * in, and its status shows whether a user's current name, password and rights still allow a login.
 * The pick-list tests save templates through the API, write schedule rows straight to the
 * database, and then read both back through PickList and PickListSchedule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRILEVIO.Tests
{
    public class UserTests
    {
        /// <summary>
        /// Builds the User PUT body: each module id becomes a Privileges entry and each store id a
        /// StoreAccess entry, and the email is the user name plus a fixed domain so it can be
        /// checked in SQL.
        /// </summary>
        internal static object PutBody(int id, string userName, string password, int currency, int[] modules, int[] stores) => new
        {
            Id = id, UserName = userName, Password = password, FirstName = "Eva", LastName = "Ek", Email = userName + "@example.com",
            ChainId = 1, CurrencyId = currency,
            Privileges = modules.Select(m => new { ModuleId = m }).ToArray(),
            StoreAccess = stores.Select(s => new { StoreId = s }).ToArray()
        };

        /// <summary>Api has no PUT: a signed-in client of its own for User.Put.</summary>
        internal static HttpClient SignedInClient()
        {
            string name = "put" + Api.Unique;
            Api.CreateUser(name, "secret", 100);
            // A cookie container of its own keeps the session cookie from the login below, so
            // later PUTs on this client are sent signed in.
            var client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(Api.WebDir) };
            // The user is made with module 100, and the login must succeed before the client is
            // returned.
            Assert.Equal(HttpStatusCode.OK, client.GetAsync("login/?username=" + name + "&password=secret").Result.StatusCode);
            return client;
        }

        /// <summary>
        /// Sends the body as JSON and returns only the status; the call blocks on Result.
        /// </summary>
        internal static HttpStatusCode Put(HttpClient client, object body) =>
            client.PutAsync("User", new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")).Result.StatusCode;

        /// <summary>
        /// A new Api each time, so no earlier session affects the result.
        /// </summary>
        private static HttpStatusCode SignIn(string userName, string password)
        {
            using (var api = new Api())
                return api.Get("login/?username=" + userName + "&password=" + password).StatusCode;
        }

        [Fact]
        public void ProfileRightsAndStoreAccessAreChangedAndReadBackThroughSignIn()
        {
            int store1 = TestStore.Create().Id, store2 = TestStore.Create().Id;
            int currency = TestStore.Currency();
            // The user starts with another name and password and no module, and the first PUT
            // renames it to name with password pw9.
            int user = Api.CreateUser("old" + Api.Unique, "old", null);
            string name = "user" + Api.Unique;
            using (var client = SignedInClient())
            using (var api = Api.SignedIn())
            {
                // With module 100 and two stores, the same name and pw9 sign in, and the profile
                // and two access rows are stored.
                Assert.Equal(HttpStatusCode.OK, Put(client, PutBody(user, name, "pw9", currency, new[] { 100 }, new[] { store1, store2 })));
                Assert.Equal(HttpStatusCode.OK, SignIn(name, "pw9"));
                Assert.Equal(1, Api.Scalar("SELECT COUNT(*) FROM anvandarehk WHERE id = @u AND fornamn = 'Eva' AND epost = @e AND valutorid = @c", "@u", user, "@e", name + "@example.com", "@c", currency));
                Assert.Equal(2, Api.Scalar("SELECT COUNT(*) FROM anvandarehkbutik WHERE anvandarid = @u AND kundid IN (@a, @b)", "@u", user, "@a", store1, "@b", store2));

                // Without the API right the user can no longer sign in; the store access is replaced.
                Assert.Equal(HttpStatusCode.OK, Put(client, PutBody(user, name, "pw9", currency, new int[0], new[] { store2 })));
                Assert.Equal(HttpStatusCode.Forbidden, SignIn(name, "pw9"));
                // After the second PUT only store2 remains in the access rows.
                Assert.Equal(store2, Api.Scalar("SELECT kundid FROM anvandarehkbutik WHERE anvandarid = @u", "@u", user));
                // An id one million above the user finds no user and gives 404.
                Assert.Equal(HttpStatusCode.NotFound, Put(client, PutBody(user + 1000000, name, "pw9", currency, new int[0], new int[0])));

                // UpdateInformation stores the password encrypted, so the plain one no longer signs in.
                Assert.Equal(HttpStatusCode.OK, Put(client, PutBody(user, name, "pw9", currency, new[] { 100 }, new int[0])));
                Assert.Equal(HttpStatusCode.OK, api.Post("User/UpdateInformation", new { Id = user, FirstName = "Eva", LastName = "Berg", Email = "eva@example.com", Password = "pw10", CurrencyId = currency }).StatusCode);
                Assert.Equal(1, Api.Scalar("SELECT COUNT(*) FROM anvandarehk WHERE id = @u AND efternamn = 'Berg' AND losenord <> 'pw10'", "@u", user));
                Assert.Equal(HttpStatusCode.Forbidden, SignIn(name, "pw10"));
            }
        }

        [Fact]
        public void AUserIsDeleted()
        {
            int user = Api.CreateUser("del" + Api.Unique, "pw", 100);
            using (var api = Api.SignedIn())
            {
                Assert.Equal(HttpStatusCode.OK, api.Delete($"User?chainid=1&userid={user}").StatusCode);
                // The row stays, with borttagen set to 1, and a second delete of the same user
                // gives 404.
                Assert.Equal(1, Api.Scalar("SELECT borttagen FROM anvandarehk WHERE id = @u", "@u", user));
                Assert.Equal(HttpStatusCode.NotFound, api.Delete($"User?chainid=1&userid={user}").StatusCode);
            }
        }

        [Fact]
        public void ABaseCurrencyIsChanged()
        {
            int user = Api.CreateUser("cur" + Api.Unique, "pw", null);
            int currency = TestStore.Currency();
            using (var api = Api.SignedIn())
            {
                // The currency change is a GET; it writes valutorid for the user, and an unknown
                // user gives 404.
                Assert.Equal(HttpStatusCode.OK, api.Get($"User/ChangeBaseCurrency?userId={user}&currencyId={currency}").StatusCode);
                Assert.Equal(currency, Api.Scalar("SELECT valutorid FROM anvandarehk WHERE id = @u", "@u", user));
                Assert.Equal(HttpStatusCode.NotFound, api.Get($"User/ChangeBaseCurrency?userId={user + 1000000}&currencyId={currency}").StatusCode);
            }
        }

        /// <summary>
        /// Friday, FridayDaysBack 3 and FridayAfternoon are the same in every template; only Monday
        /// and MondayDaysBack vary, and days not set read back false.
        /// </summary>
        private static object Template(int id, string name, bool monday, int mondayDaysBack) => new
        {
            Id = id, TemplateName = name, Monday = monday, Friday = true, MondayDaysBack = mondayDaysBack, FridayDaysBack = 3, FridayAfternoon = true
        };

        [Fact]
        public void PickListTemplatesAreSavedListedAndDeleted()
        {
            string name = "Plock " + Api.Unique;
            using (var api = Api.SignedIn())
            {
                // Id 0 makes a new template and gives 201; the id is then looked up by its name.
                Assert.Equal(HttpStatusCode.Created, api.Post("PickListTemplates", Template(0, name, true, 1)).StatusCode);
                int id = Api.Scalar("SELECT id FROM MallarPlockListor WHERE mallnamn = @n", "@n", name).Value;
                var listed = Api.Read<List<JObject>>(api.Get("PickListTemplates")).Single(t => (int)t["Id"] == id);
                Assert.True((bool)listed["Monday"] && (bool)listed["Friday"] && (bool)listed["FridayAfternoon"] && !(bool)listed["Tuesday"]);
                Assert.Equal(3, (int)listed["FridayDaysBack"]);

                // Posting again with the existing id updates that template and gives 200.
                Assert.Equal(HttpStatusCode.OK, api.Post("PickListTemplates", Template(id, name + " b", false, 2)).StatusCode);
                var one = Api.Read<JObject>(api.Get("PickListTemplates/" + id));
                Assert.Equal(name + " b", (string)one["TemplateName"]);
                Assert.False((bool)one["Monday"]);
                Assert.Equal(2, (int)one["MondayDaysBack"]);

                // Delete gives 204; after that, both read and delete give 404.
                Assert.Equal(HttpStatusCode.NoContent, api.Delete("PickListTemplates/" + id).StatusCode);
                Assert.Equal(HttpStatusCode.NotFound, api.Get("PickListTemplates/" + id).StatusCode);
                Assert.Equal(HttpStatusCode.NotFound, api.Delete("PickListTemplates/" + id).StatusCode);
            }
        }

        [Fact]
        public void TodaysPickListsAndAStoresSchedulesAreRead()
        {
            int weekdayStore = TestStore.Create().Id, standardStore = TestStore.Create().Id;
            string weekday = "Vardag " + Api.Unique, standard = "Standard " + Api.Unique;
            using (var api = Api.SignedIn())
            {
                Assert.Equal(HttpStatusCode.Created, api.Post("PickListTemplates", Template(0, weekday, true, 1)).StatusCode);
                Assert.Equal(HttpStatusCode.Created, api.Post("PickListTemplates", Template(0, standard, false, 0)).StatusCode);
                int weekdayId = Api.Scalar("SELECT id FROM MallarPlockListor WHERE mallnamn = @n", "@n", weekday).Value;
                int standardId = Api.Scalar("SELECT id FROM MallarPlockListor WHERE mallnamn = @n", "@n", standard).Value;
                // The first store has a week-day template running today and a standard one; the
                // second only a standard one.
                int schedule = Api.Scalar("INSERT INTO PlockListorSchema (ButikId, MallId, StartDatum, SlutDatum, StandardMall) VALUES (@s, @m, @f, @t, 0); SELECT CAST(scope_identity() AS int)",
                    "@s", weekdayStore, "@m", weekdayId, "@f", DateTime.Now.AddDays(-1), "@t", DateTime.Now.AddDays(1)).Value;
                Api.Scalar("INSERT INTO PlockListorSchema (ButikId, MallId, StartDatum, SlutDatum, StandardMall) VALUES (@s, @m, '2000-01-01', '2000-01-01', 1); SELECT 0", "@s", weekdayStore, "@m", standardId);
                Api.Scalar("INSERT INTO PlockListorSchema (ButikId, MallId, StartDatum, SlutDatum, StandardMall) VALUES (@s, @m, '2000-01-01', '2000-01-01', 1); SELECT 0", "@s", standardStore, "@m", standardId);

                var today = Api.Read<List<JObject>>(api.Get("PickList"));
                // For the first store the dated template wins over its standard one; the second
                // store, which has only a standard schedule, gets that one.
                Assert.Equal(weekday, (string)today.Single(d => (int)d["StoreId"] == weekdayStore)["TemplateName"]);
                Assert.Equal(standard, (string)today.Single(d => (int)d["StoreId"] == standardStore)["TemplateName"]);

                // Rights for one store give exactly one entry, which holds both of that store's
                // schedules.
                var schedules = Api.Read<List<JObject>>(api.Post("PickListSchedule/PostGetPickListSchedule", new { StoreRights = new[] { weekdayStore } })).Single();
                Assert.Equal(weekdayStore, (int)schedules["StoreId"]);
                var running = schedules["PickListSchedules"].Single(s => (int)s["ScheduleId"] == schedule);
                Assert.Equal(weekdayId, (int)running["TemplateId"]);
                Assert.Equal(weekday, (string)running["TemplateName"]);
                Assert.False((bool)running["Standard"]);
                Assert.Equal(2, schedules["PickListSchedules"].Count());
                // ShortPickLists lists templates as Id and Name, and includes the standard
                // template.
                Assert.Contains(schedules["ShortPickLists"], p => (int)p["Id"] == standardId && (string)p["Name"] == standard);
            }
        }
    }
}
