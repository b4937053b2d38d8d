using System;
using System.IO;
using System.Linq;
using System.Net;
using BRILEVIO.Models;
using global::HKService.Classes;
using RestSharp;
using Xunit;

namespace HKService.Tests
{
    /// <summary>The service's housekeeping jobs: heartbeat, session check, logins.</summary>
    [Collection("till")]
    public class SessionJobTests
    {
        [Fact]
        public void HeartbeatPostsTheSettingsAndMarksTheStoreAlive()
        {
            var till = Till.Create();
            // Clearing both columns first means the values checked afterwards can only come from
            // the heartbeat.
            Pos.Hk("UPDATE butikregister SET inloggad = NULL, TimeZoneOffset = NULL WHERE id = @s; SELECT 0", "@s", till.StoreId);
            var handler = till.Handler();
            try
            {
                ((ClientSettings)Timers.Get(handler, "_clientSettings")).LastDiscountGroupSync = new DateTime(2020, 5, 6, 7, 8, 9);
                Pos.Call(handler, "HeartBeat", null, null);
            }
            finally
            {
                // The handler's timers are disposed even when the call throws, so none fires
                // during a later test.
                Timers.Stop(handler);
            }
            // The date set in memory before the call comes back from the till's settings, so the
            // heartbeat carried the settings there.
            Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 9), till.Settings().LastDiscountGroupSync);
            var store = Pos.HkRows("SELECT inloggad, TimeZoneOffset FROM butikregister WHERE id = @s", "@s", till.StoreId).Single();
            // inloggad is compared with UTC, with five minutes' slack for the run time.
            Assert.True(Math.Abs(((DateTime)store["inloggad"] - DateTime.UtcNow).TotalMinutes) < 5);
            // The offset is in minutes: a till at UTC+2 stores 120.
            Assert.Equal((decimal)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes, Convert.ToDecimal(store["TimeZoneOffset"]));
        }

        [Fact]
        public void TheSessionCheckLogsInAgainWhenTheCookieIsGone()
        {
            var till = Till.Create();
            var handler = till.Handler();
            try
            {
                // A client without the Forms cookie (Session answers 401): the check logs in again.
                var anonymous = new RestClient(till.Ss.WebDir) { CookieContainer = new CookieContainer() };
                Timers.Set(handler, "_restClient", anonymous);
                Pos.Call(handler, "CheckSession");
                var renewed = (RestClient)Timers.Get(handler, "_restClient");
                // A new client replaced the one without the cookie.
                Assert.NotSame(anonymous, renewed);
                Assert.Equal(HttpStatusCode.OK, renewed.Execute(new RestRequest("Session/")).StatusCode);

                // The timer's loop asks Session until it is no longer 401.
                Timers.Set(handler, "_restClient", anonymous);
                // This overload is the one the timer calls, and it loops until Session no longer
                // answers 401.
                Pos.Call(handler, "CheckSession", null, null);
                Assert.Equal(HttpStatusCode.OK, ((RestClient)Timers.Get(handler, "_restClient")).Execute(new RestRequest("Session/")).StatusCode);
            }
            finally
            {
                Timers.Stop(handler);
            }
        }

        [Fact]
        public void ARefusedLoginGivesNoClient()
        {
            Till.EnsureApiClient();
            Pos.LogFolders();
            string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PCKassaHKService", "WellaVexHKLog.txt");
            // The log's length is read first, so only lines written by this test are searched.
            long before = Pos.Length(log);
            // One call uses a wrong key for a known client, the other a user that does not exist,
            // and both give null.
            Assert.Null(HkLogin.CreateClient(Pos.WebDir, "ApiClient", "wrong-" + Pos.Unique, "key"));
            Assert.Null(HkLogin.CreateClient(Pos.WebDir, "nobody-" + Pos.Unique, "x", 1));
            Assert.Contains("Call to login controller failed", Pos.Tail(log, before));
        }
    }

    /// <summary>
    /// The tests share the till's databases and the settings and log files, so they must not run at
    /// the same time.
    /// </summary>
    [CollectionDefinition("till", DisableParallelization = true)]
    public class TillCollection
    {
    }

    /// <summary>The SyncHandler's fields: its timers are stopped after a test so none fires later.</summary>
    public static class Timers
    {
        public static void Stop(object handler)
        {
            // Every Timer field is disposed, and one never set is skipped.
            foreach (var f in handler.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
                if (f.FieldType == typeof(System.Timers.Timer))
                    ((System.Timers.Timer)f.GetValue(handler))?.Dispose();
        }

        /// <summary>
        /// An unknown field name makes GetField return null, so Get and Set then throw
        /// NullReferenceException.
        /// </summary>
        public static object Get(object o, string field) =>
            o.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(o);

        public static void Set(object o, string field, object value) =>
            o.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(o, value);
    }
}
