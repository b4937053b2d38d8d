/*
 * Gives the tests a cookie-keeping HTTP client for the running API and static helpers that run
 * parameterised SQL against the FENNENOR catalog. SignedIn joins the two: CreateUser writes a user
 * row with a right, then a login GET stores the session cookie in that client, so later calls on
 * the instance are signed in. The HTTP helpers block on Result and return the raw response, which
 * Read turns into JSON types.
 */
using System;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace BRILEVIO.Tests
{
    /// <summary>
    /// The running web API (scripts/start.sh) and its FENNENOR catalog through the SQL Server
    /// stand-in: HTTP calls with the Forms cookie, and parameterised SQL to make test data.
    /// </summary>
    public class Api : IDisposable
    {
        /// <summary>
        /// Relative resources such as "login/" resolve against this base, so an HK_WEBDIR value
        /// needs its trailing slash.
        /// </summary>
        public static readonly string WebDir = Environment.GetEnvironmentVariable("HK_WEBDIR") ?? "http://127.0.0.1:8080/api/";
        public const string Db = "Data Source=127.0.0.1,1433;Initial Catalog=FENNENOR;User ID=hk;Password=hk;Pooling=false";
        private readonly HttpClient _client;

        public Api()
        {
            _client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(WebDir) };
        }

        /// <summary>
        /// Abs comes after the remainder, so the value lies in 0..999999; a hash of -1234567 gives
        /// -234567, then 234567.
        /// </summary>
        public static int Unique => Math.Abs(Guid.NewGuid().GetHashCode() % 1000000);

        /// <summary>A head-office user with the API right (module 100), signed in.</summary>
        public static Api SignedIn()
        {
            var api = new Api();
            string name = "api" + Unique;
            CreateUser(name, "secret", 100);
            // A non-200 answer throws InvalidOperationException with the text "login failed".
            Assert(api.Get("login/?username=" + name + "&password=secret").StatusCode == HttpStatusCode.OK, "login");
            return api;
        }

        public static int CreateUser(string name, string password, int? module)
        {
            // The insert runs only when the table has no rows, because ?? evaluates its right side
            // only when the first query returns null.
            int chain = Scalar("SELECT TOP 1 id FROM kedjeregister") ?? Scalar("INSERT INTO kedjeregister (kundnr, namn) VALUES (1, 'Kedjan'); SELECT CAST(scope_identity() AS int)").Value;
            int user = Scalar("INSERT INTO anvandarehk (valutorid, kedjeid, anvandarnamn, losenord, borttagen) VALUES (1, @k, @n, @p, 0); SELECT CAST(scope_identity() AS int)",
                "@k", chain, "@n", name, "@p", password).Value;
            if (module.HasValue)
                Scalar("INSERT INTO anvadarehkrattigheter (anvandarid, modulid) VALUES (@u, @m); SELECT 0", "@u", user, "@m", module.Value);
            return user;
        }

        /// <summary>Runs parameterised SQL; returns the first column of the first row as int, if any.</summary>
        public static int? Scalar(string sql, params object[] nameValues)
        {
            using (var con = new SqlConnection(Db))
            using (var cmd = new SqlCommand(sql, con))
            {
                // Arguments come in name, value pairs: ("@n", "x", "@k", 5) adds @n and @k, and a
                // null value is sent as DBNull.
                for (int i = 0; i < nameValues.Length; i += 2)
                    cmd.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
                con.Open();
                object o = cmd.ExecuteScalar();
                // No row and a database NULL both give null.
                return o == null || o is DBNull ? (int?)null : Convert.ToInt32(o);
            }
        }

        public HttpResponseMessage Get(string resource) => _client.GetAsync(resource).Result;
        public HttpResponseMessage Delete(string resource) => _client.DeleteAsync(resource).Result;
        /// <summary>
        /// A null body is serialised as the JSON text null.
        /// </summary>
        public HttpResponseMessage Post(string resource, object body) =>
            _client.PostAsync(resource, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")).Result;

        public static T Read<T>(HttpResponseMessage response) => JsonConvert.DeserializeObject<T>(response.Content.ReadAsStringAsync().Result);

        private static void Assert(bool ok, string what)
        {
            if (!ok) throw new InvalidOperationException(what + " failed");
        }

        public void Dispose() => _client.Dispose();
    }
}
