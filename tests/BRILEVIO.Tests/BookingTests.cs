/*
 * Drives the booking calendar through the running API and checks answers, database rows and mails.
 * Each test makes its own store and till numbers from Api.Unique, so rows and mail addresses
 * differ between tests. TestData builds the fixtures: a resource is posted as the till would post
 * it and optionally edited with mail templates, services and their links are inserted in SQL,
 * customers are registered by a signed-in office user, and web bookings are posted without an end
 * time. Mails are found by polling the SMTP sink's maildir for texts that include the test's
 * unique address.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRILEVIO.Tests
{
    /// <summary>
    /// The web booking calendar through the running host: resources from the till, services,
    /// customer accounts, free times, bookings and their mails (read from the SMTP sink's
    /// maildir), and what the till syncs of it.
    /// </summary>
    public class BookingTests
    {
        /// <summary>
        /// Midnight UTC ten days ahead lies beyond the 24-hour cancellation limit that EditResource
        /// sets, so bookings on this day can be deleted, while one two hours away is refused.
        /// </summary>
        private static readonly DateTime Day = DateTime.UtcNow.Date.AddDays(10);

        [Fact]
        public void ResourcesArePostedByTheTillAndEditedInTheWebOffice()
        {
            // The two till numbers are consecutive: a Unique of 4711 gives till 4711 and gone
            // 4712.
            int store = TestStore.Create().Id, till = Api.Unique, gone = till + 1;
            using (var api = new Api())
            {
                var post = api.Post("BookingCalendarResources/Post", new[]
                {
                    new { PCKassaId = till, StoreId = store, FullName = "Anna Andersson", IsSentFromPCKassa = true },
                    new { PCKassaId = gone, StoreId = store, FullName = "Bo Berg", IsSentFromPCKassa = true }
                });
                Assert.Contains("(0 ignored, 0 updated, 2 created)", post.Content.ReadAsStringAsync().Result);
                // The till's next list lacks Bo: he is marked removed.
                api.Post("BookingCalendarResources/Post", new[] { new { PCKassaId = till, StoreId = store, FullName = "Anna A", IsSentFromPCKassa = true } });
                // The second list names only the first till number, so the resource with the other
                // number no longer answers to a lookup.
                Assert.Equal(HttpStatusCode.NotFound, api.Get("BookingCalendarResources/GetByPCKassaId?PCKassaId=" + gone).StatusCode);

                var resource = Api.Read<JObject>(api.Get("BookingCalendarResources/GetByPCKassaId?PCKassaId=" + till));
                Assert.Equal("Anna A", (string)resource["FullName"]);
                // This value is read before any edit.
                Assert.Equal(24, (int)resource["LastCancellationTime"]);

                string mail = "salong" + Api.Unique + "@example.com";
                TestData.EditResource(api, (int)resource["Id"], till, store, mail);
                var edited = Api.Read<JObject>(api.Get("BookingCalendarResources/GetById?resourceId=" + resource["Id"]));
                Assert.Equal("Anna", (string)edited["DisplayName"]);
                Assert.Equal(mail, (string)edited["Email"]);
                // The response masks the SMTP password, although EditResource sent a real one.
                Assert.Equal("**********", (string)edited["EmailSmtpPassword"]);
                Assert.Contains(Api.Read<JArray>(api.Get("BookingCalendarResources")), r => (int)r["Id"] == (int)resource["Id"]);

                // The test mail goes to the resource's own address; WaitForMail needs both that
                // address and the subject in one file.
                Assert.Equal(HttpStatusCode.OK, api.Post("BookingCalendarResources/PostSendTestMail",
                    new { Id = (int)resource["Id"], StoreId = store, Email = mail, EmailSmtpServer = "smtp.mailhost.example", EmailSmtpPort = 25 }).StatusCode);
                Assert.Contains("This is your requested test mail", TestData.WaitForMail(mail, "Subject: Mail from Web Office"));
            }
        }

        [Fact]
        public void ServicesAndTagsAreListed()
        {
            int store = TestStore.Create().Id;
            int resource = TestData.Resource(store, Api.Unique, null);
            int cut = TestData.Service(store, "Klippning", 30, 350m, resource);
            // This tag has sort order 2 and is inserted before the one with order 1, yet the tag
            // list expects "Först" first, so the listing follows the sort order, not the insert
            // order. Only this tag is linked to the service.
            int tag = Api.Scalar("INSERT INTO bokningskalendertaggar (butiksid, tagg, sorteringsordning) VALUES (@s, 'Hår', 2); SELECT CAST(scope_identity() AS int)", "@s", store).Value;
            Api.Scalar("INSERT INTO bokningskalendertaggar (butiksid, tagg, sorteringsordning) VALUES (@s, 'Först', 1); SELECT 0", "@s", store);
            Api.Scalar("INSERT INTO bokningskalendertaggar_bokningskalendertjanster (bokningskalendertaggarid, bokningskalendertjansterid) VALUES (@t, @c); SELECT 0", "@t", tag, "@c", cut);
            using (var api = new Api())
            {
                var services = Api.Read<JArray>(api.Get("BookingCalendarServices/GetByStoreId?storeId=" + store));
                // The store has exactly one service, so Single also checks that no other store's
                // services leak in.
                var service = Assert.Single(services);
                Assert.Equal("Klippning", (string)service["Name"]);
                Assert.Equal(30, (int)service["Duration"]);
                Assert.Equal(350m, (decimal)service["Price"]);
                Assert.Equal(new[] { resource }, service["Resources"].Select(x => (int)x));
                Assert.Equal(new[] { tag }, service["Tags"].Select(x => (int)x));
                Assert.Equal("Klippning", (string)Api.Read<JObject>(api.Get("BookingCalendarServices/GetById?serviceId=" + cut))["Name"]);
                Assert.Contains(Api.Read<JArray>(api.Get("BookingCalendarServices")), s => (int)s["Id"] == cut);

                var tags = Api.Read<JArray>(api.Get("BookingCalendarServiceTags/GetByStoreId?storeId=" + store));
                Assert.Equal(new[] { "Först", "Hår" }, tags.Select(t => (string)t["Tag"]));
                Assert.Equal("Hår", (string)Api.Read<JObject>(api.Get("BookingCalendarServiceTags/GetById?serviceTagId=" + tag))["Tag"]);
                Assert.Contains(Api.Read<JArray>(api.Get("BookingCalendarServiceTags")), t => (int)t["Id"] == tag);
                // A store without services answers NotFound rather than an empty list.
                Assert.Equal(HttpStatusCode.NotFound, api.Get("BookingCalendarServices/GetByStoreId?storeId=-1").StatusCode);
            }
        }

        [Fact]
        public void CustomerRegistersSignsInAndGetsTheForgottenPasswordMail()
        {
            string name = "kund" + Api.Unique, mail = name + "@example.com";
            // The office client is signed in; the customer client starts without any cookie.
            using (var office = Api.SignedIn())
            using (var customer = new Api())
            {
                var user = new { Id = -1, Username = name, Password = "hemligt", Email = mail, Firstname = "Karin", Lastname = "Kund", Telephone = "070" + Api.Unique, CustomerNo = "K" + Api.Unique };
                Assert.Equal(HttpStatusCode.Created, office.Post("BookingCalendarUsers/Post", user).StatusCode);
                // The same user posted again is refused as a duplicate.
                Assert.Equal(HttpStatusCode.Conflict, office.Post("BookingCalendarUsers/Post", user).StatusCode);

                // The password is stored encrypted, and signing in compares the stored text.
                string stored = TestData.Text("SELECT losenord FROM bokningskalenderanvandare WHERE anvandarnamn = @n", "@n", name);
                Assert.NotEqual("hemligt", stored);
                Assert.Equal(HttpStatusCode.Forbidden, customer.Post("BookingCalendarUsers/Authenticate?username=" + name + "&password=hemligt", null).StatusCode);
                // The stored text is escaped because it goes into the query string, where
                // characters such as + or / would otherwise change it.
                Assert.Equal(HttpStatusCode.OK, customer.Post("BookingCalendarUsers/Authenticate?username=" + name + "&password=" + Uri.EscapeDataString(stored), null).StatusCode);
                // The session call succeeds only because Authenticate left its cookie in the
                // customer client.
                Assert.Equal(HttpStatusCode.OK, customer.Get("Session").StatusCode);

                Assert.Equal(HttpStatusCode.OK, customer.Post("BookingCalendarUsers/SendMailForgotPassword",
                    new { Username = name, Email = mail, Firstname = "Karin", Lastname = "Kund", CultureName = "sv-SE", ResetPasswordURL = "http://booking.example/reset/" + name }).StatusCode);
                string sent = TestData.WaitForMail(mail, "Subject: Reset Password");
                Assert.Contains("do-not-reply@portal-three.example", sent);
                Assert.Contains(name, sent);
            }
        }

        [Fact]
        public void FreeTimeSlotsFollowTheScheduleAndTheBookings()
        {
            int store = TestStore.Create().Id, till = Api.Unique;
            int resource = TestData.Resource(store, till, null);
            int cut = TestData.Service(store, "Klippning", 30, 300m, resource), wash = TestData.Service(store, "Tvätt", 15, 100m, resource);
            using (var api = new Api())
            {
                // The till's schedule for the day and a booking made in the till.
                api.Post("BookingCalendarResourceSchedules/Post", new[] { new { StoreId = store, PCKassaId = 1, PCKassaUserId = till, StartDate = Day, EndDate = Day, StartTime = "09:00", EndTime = "17:00", Action = 1, ScheduleChangeId = 1 } });
                // The booking names its resource by till number; its own number, till + 1, is the
                // till's booking number.
                api.Post("BookingCalendarBookings/Post", new { PCKassaId = till + 1, StoreId = store, StartTime = Day.AddHours(10), EndTime = Day.AddHours(10.75), Resource = new { PCKassaId = till } });
                // The two services add up to 30 + 15 = 45 minutes, and each slot is turned into
                // its UTC hour of day, so 09:15 becomes 9.25.
                var slots = Api.Read<JArray>(api.Post("BookingCalendarBookings/GetFreeTimeSlots", new { ResourceId = resource, ServiceIds = new[] { cut, wash }, DateTime = Day }))
                    .Select(s => ((DateTime)s["StartTime"]).ToUniversalTime().TimeOfDay.TotalHours).ToList();
                // 45 minutes in steps of 15 from 09:00; 09:30 and 09:45 would overlap 10:00-10:45.
                Assert.Equal(new[] { 9, 9.25, 10.75, 11 }, slots.Take(4));
                // The last slot starts at 16:15, and 16:15 plus 45 minutes ends exactly at the
                // 17:00 close.
                Assert.Equal(16.25, slots.Last());
                // A day without a schedule gives one empty slot.
                var none = Assert.Single(Api.Read<JArray>(api.Post("BookingCalendarBookings/GetFreeTimeSlots", new { ResourceId = resource, ServiceIds = new[] { cut }, DateTime = Day.AddDays(1) })));
                // The single slot has no real times, and its EndTime is DateTime.MinValue.
                Assert.Equal(DateTime.MinValue, (DateTime)none["EndTime"]);
            }
        }

        [Fact]
        public void WebBookingIsMadeConfirmedListedAndCancelledWithMails()
        {
            string customer = "kund" + Api.Unique, mail = customer + "@example.com";
            int store = TestStore.Create().Id, till = Api.Unique;
            int resource = TestData.Resource(store, till, "salong@example.com");
            int cut = TestData.Service(store, "Klippning", 30, 300m, resource);
            int user = TestData.Customer(customer);
            using (var api = new Api())
            {
                // No end time is sent: the server derives it from the service, so 13:00 plus 30
                // minutes gives the 13:30 checked below.
                var booking = new
                {
                    StoreId = store, IsCreatedInWebOffice = true, StartTime = Day.AddHours(13),
                    Resource = new { Id = resource }, Services = new[] { new { Id = cut } },
                    User = new { Id = user }
                };
                var made = api.Post("BookingCalendarBookings/Post", booking);
                Assert.Equal(HttpStatusCode.Created, made.StatusCode);
                int id = (int)Api.Read<JObject>(made)["Id"];
                // The received mail is built from the templates set by EditResource, so its
                // subject starts with the text of the booking subject template.
                Assert.Contains("Subject: Your booking at", TestData.WaitForMail(mail, "has been received"));

                var unconfirmed = Assert.Single(Api.Read<JArray>(api.Get("BookingCalendarBookings/GetUnConfirmedByResourceId?resourceId=" + resource)));
                Assert.Equal(Day.AddHours(13.5), ((DateTime)unconfirmed["EndTime"]).ToUniversalTime());
                Assert.StartsWith("Klippning", (string)unconfirmed["Note"]);

                // The till confirms it by posting it back with its own number.
                unconfirmed["WellaVexId"] = till + 7;
                unconfirmed["PCKassaId"] = till + 7;
                Assert.Equal(HttpStatusCode.NoContent, api.Post("BookingCalendarBookings/Post", unconfirmed).StatusCode);
                TestData.WaitForMail(mail, "is confirmed");
                // With no unconfirmed bookings left, the list answers NotFound rather than an
                // empty array.
                Assert.Equal(HttpStatusCode.NotFound, api.Get("BookingCalendarBookings/GetUnConfirmedByResourceId?resourceId=" + resource).StatusCode);
                Assert.Equal(id, (int)Assert.Single(Api.Read<JArray>(api.Get("BookingCalendarBookings/GetConfirmedByResourceId?resourceId=" + resource)))["Id"]);
                Assert.Equal(id, (int)Assert.Single(Api.Read<JArray>(api.Get("BookingCalendarBookings/GetByResourceId?resourceId=" + resource)))["Id"]);
                Assert.Contains(Api.Read<JArray>(api.Get("BookingCalendarBookings/GetAllConfirmed")), b => (int)b["Id"] == id);

                // The delete is allowed because the booking starts ten days ahead, beyond the
                // 24-hour limit.
                Assert.Equal(HttpStatusCode.NoContent, api.Delete("BookingCalendarBookings/" + id).StatusCode);
                TestData.WaitForMail(mail, "has been cancelled");
                // Posting the deleted booking again no longer finds it.
                Assert.Equal(HttpStatusCode.NotFound, api.Post("BookingCalendarBookings/Post", unconfirmed).StatusCode);
                Assert.Equal(id, (int)Assert.Single(Api.Read<JArray>(api.Get("BookingCalendarBookings/GetDeletedByUserId?userId=" + user)))["Id"]);
                Assert.Equal(id, (int)Assert.Single(Api.Read<JArray>(api.Get("BookingCalendarBookings/GetDeletedByResourceId?resourceId=" + resource)))["Id"]);
                Assert.Equal(HttpStatusCode.NotFound, api.Delete("BookingCalendarBookings/" + (id + 100000)).StatusCode);
            }
        }

        [Fact]
        public void TillRejectsRemovesAndPostsBookings()
        {
            string customer = "kund" + Api.Unique, mail = customer + "@example.com";
            int store = TestStore.Create().Id, till = Api.Unique;
            int resource = TestData.Resource(store, till, "salong@example.com");
            int user = TestData.Customer(customer);
            using (var api = new Api())
            {
                int web = TestData.WebBooking(api, store, resource, TestData.Service(store, "Klippning", 60, 300m, resource), user, Day.AddHours(9));
                // Rejected by the till: WellaVexId -1, and the customer is told.
                var rejected = Assert.Single(Api.Read<JArray>(api.Get("BookingCalendarBookings/GetUnConfirmedByResourceId?resourceId=" + resource)));
                // -1 in both fields is how the till marks a booking as rejected.
                rejected["WellaVexId"] = -1;
                rejected["PCKassaId"] = -1;
                Assert.Equal(HttpStatusCode.NoContent, api.Post("BookingCalendarBookings/Post", rejected).StatusCode);
                TestData.WaitForMail(mail, "could not be accepted");
                Assert.Equal(web, (int)Assert.Single(Api.Read<JArray>(api.Get("BookingCalendarBookings/GetRejectedByUserId?userId=" + user)))["Id"]);
                Assert.Equal(web, (int)Assert.Single(Api.Read<JArray>(api.Get("BookingCalendarBookings/GetRejectedByResourceId?resourceId=" + resource)))["Id"]);

                // Bookings made in the till, as SyncBookings posts them: one past, one in two hours.
                var past = new { PCKassaId = till + 1, StoreId = store, CustomerNo = customer, Contact = "Karin", Note = "Färg",
                    StartTime = DateTime.UtcNow.Date.AddDays(-3).AddHours(9), EndTime = DateTime.UtcNow.Date.AddDays(-3).AddHours(10),
                    Resource = new { PCKassaId = till, StoreId = store, FullName = "Anna", IsSentFromPCKassa = true } };
                // The same till booking number and store posted twice makes an update the second
                // time: Created first, then NoContent.
                Assert.Equal(HttpStatusCode.Created, api.Post("BookingCalendarBookings/Post", past).StatusCode);
                Assert.Equal(HttpStatusCode.NoContent, api.Post("BookingCalendarBookings/Post", past).StatusCode);
                // The customer number ties the till booking to the customer account, and the
                // resource's till number resolves to its web id.
                var old = Assert.Single(Api.Read<JArray>(api.Get("BookingCalendarBookings/GetOldByUserId?userId=" + user)));
                Assert.Equal(till + 1, (int)old["WellaVexId"]);
                Assert.Equal(resource, (int)old["Resource"]["Id"]);
                Assert.Single(Api.Read<JArray>(api.Get("BookingCalendarBookings/GetOldByResourceId?resourceId=" + resource)));

                var soon = new { PCKassaId = till + 2, StoreId = store, CustomerNo = customer, Note = "",
                    StartTime = DateTime.UtcNow.AddHours(2), EndTime = DateTime.UtcNow.AddHours(3), Resource = new { PCKassaId = till } };
                int soonId = (int)Api.Read<JObject>(api.Post("BookingCalendarBookings/Post", soon))["Id"];
                var late = api.Delete("BookingCalendarBookings/" + soonId);
                // Two hours ahead is inside the 24-hour limit; the message is the resource's
                // template with {0} filled by 24.
                Assert.Equal(HttpStatusCode.Forbidden, late.StatusCode);
                Assert.Equal("Cancellations must be made at least 24 hours before the booked time!", late.Content.ReadAsStringAsync().Result);

                // Removed in the till: found by the till's number and store, and the customer is told.
                Assert.Equal(HttpStatusCode.NoContent, api.Post("BookingCalendarBookings/RemoveBookingByWellaVexId?WellaVexId=" + (till + 2) + "&storeId=" + store, null).StatusCode);
                TestData.WaitForMail(mail, "has been cancelled");
                Assert.Equal(soonId, (int)Assert.Single(Api.Read<JArray>(api.Get("BookingCalendarBookings/GetDeletedByResourceId?resourceId=" + resource)))["Id"]);
                // The same till number under another store finds nothing.
                Assert.Equal(HttpStatusCode.NotFound, api.Post("BookingCalendarBookings/RemoveBookingByWellaVexId?WellaVexId=" + (till + 2) + "&storeId=" + (store + 1), null).StatusCode);
            }
        }

        [Fact]
        public void TillFetchesTheStoresWebBookings()
        {
            int store = TestStore.Create().Id, till = Api.Unique;
            int resource = TestData.Resource(store, till, null);
            int user = TestData.Customer("kund" + Api.Unique);
            int cut = TestData.Service(store, "Klippning", 60, 300m, resource);
            using (var api = new Api())
            {
                // Web bookings: one to come, one past, one the till rejected; and one made in the till.
                int web = TestData.WebBooking(api, store, resource, cut, user, Day.AddHours(9));
                TestData.WebBooking(api, store, resource, cut, user, DateTime.UtcNow.Date.AddDays(-2).AddHours(9));
                int other = TestData.WebBooking(api, store, resource, cut, user, Day.AddHours(11));
                var rejected = Api.Read<JArray>(api.Get("BookingCalendarBookings/GetUnConfirmedByResourceId?resourceId=" + resource)).Single(x => (int)x["Id"] == other);
                rejected["WellaVexId"] = -1;
                rejected["PCKassaId"] = -1;
                api.Post("BookingCalendarBookings/Post", rejected);
                api.Post("BookingCalendarBookings/Post", new { PCKassaId = till + 5, StoreId = store, StartTime = Day.AddHours(14), EndTime = Day.AddHours(15), Resource = new { PCKassaId = till } });

                var response = api.Get("BookingCalendarBookings/?storeId=" + store);
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                var booking = Assert.Single(Api.Read<JArray>(response));
                Assert.Equal(web, (int)booking["Id"]);
                // The till has not given this booking a number yet, so PCKassaId is still 0.
                Assert.Equal(0, (int)booking["PCKassaId"]);
                Assert.Equal(till, (int)booking["Resource"]["PCKassaId"]);
                Assert.Equal(user, (int)booking["User"]["Id"]);
                // The customer's password comes back as null in the till's list.
                Assert.Equal(JTokenType.Null, booking["User"]["Password"].Type);
                Assert.Equal(Day.AddHours(9), ((DateTime)booking["StartTime"]).ToUniversalTime());
                Assert.Equal(HttpStatusCode.NotFound, api.Get("BookingCalendarBookings/?storeId=" + (store + 100000)).StatusCode);
            }
        }

        [Fact]
        public void ResourceSchedulesArePostedAndTheirChangeIdsConfirmed()
        {
            int store = TestStore.Create().Id, till = Api.Unique;
            int resource = TestData.Resource(store, till, null);
            using (var api = new Api())
            {
                // period becomes the schedule row's till number; action 2 shifts the start to
                // 10:00 so the update can be seen.
                Func<int, int, int, object> schedule = (period, action, change) => new
                {
                    StoreId = store, PCKassaId = period, PCKassaUserId = till, StartDate = Day, EndDate = Day.AddDays(4),
                    StartTime = action == 2 ? "10:00" : "09:00", EndTime = "17:00", Action = action, ScheduleChangeId = change
                };
                // The third entry uses till + 1, which no resource has, so it is ignored and its
                // change id 13 is missing from the answer.
                var answer = Api.Read<JObject>(api.Post("BookingCalendarResourceSchedules/Post", new[]
                {
                    schedule(501, 1, 11), schedule(502, 1, 12),
                    new { StoreId = store, PCKassaId = 503, PCKassaUserId = till + 1, StartDate = Day, EndDate = Day, StartTime = "09:00", EndTime = "12:00", Action = 1, ScheduleChangeId = 13 }
                }));
                Assert.Equal(new[] { 11, 12 }, answer["SuccessfullChangeIds"].Select(x => (int)x));
                Assert.Contains("(1 ignored, 0 updated, 2 created, 0 deleted)", (string)answer["ResponseMessage"]);

                // Action 2 updates row 501 and action 3 removes row 502, which leaves one row for
                // the resource.
                answer = Api.Read<JObject>(api.Post("BookingCalendarResourceSchedules/Post", new[] { schedule(501, 2, 14), schedule(502, 3, 15) }));
                Assert.Equal(new[] { 14, 15 }, answer["SuccessfullChangeIds"].Select(x => (int)x));
                Assert.Equal("10:00", TestData.Text("SELECT starttid FROM bokningskalenderresurser_schema WHERE resursid = @r AND pckassaid = 501", "@r", resource));
                Assert.Equal(1, Api.Scalar("SELECT COUNT(*) FROM bokningskalenderresurser_schema WHERE resursid = @r", "@r", resource));
            }
        }
    }

    /// <summary>
    /// Test data for the booking tests, and the SMTP sink's mails. No action makes services: they
    /// are made directly in FENNENOR.
    /// </summary>
    internal static class TestData
    {
        /// <summary>A resource as the till posts it, with the web office's mail settings when mail is given.</summary>
        public static int Resource(int store, int till, string mail)
        {
            // The resource is looked up by till number after the post, since the post's answer is
            // not read for an id.
            using (var api = new Api())
            {
                api.Post("BookingCalendarResources/Post", new[] { new { PCKassaId = till, StoreId = store, FullName = "Anna Andersson", IsSentFromPCKassa = true } });
                int id = (int)Api.Read<JObject>(api.Get("BookingCalendarResources/GetByPCKassaId?PCKassaId=" + till))["Id"];
                // Without a mail address the resource keeps the values the till posted.
                if (mail != null)
                    EditResource(api, id, till, store, mail);
                return id;
            }
        }

        /// <summary>
        /// Sending Id makes this post an update of the existing resource. The templates hold the
        /// fixed phrases that the mail tests search for, and they set a 24-hour cancellation limit.
        /// </summary>
        public static void EditResource(Api api, int id, int till, int store, string mail)
        {
            var response = api.Post("BookingCalendarResources/Post", new[]
            {
                new
                {
                    Id = id, PCKassaId = till, StoreId = store, FullName = "Anna A", DisplayName = "Anna", Description = "Frisör",
                    LastBookingTime = 1, LastCancellationTime = 24, LastCancellationMessage = "Cancellations must be made at least {0} hours before the booked time!",
                    Email = mail, EmailSmtpServer = "smtp.mailhost.example", EmailSmtpPort = 25, EmailSmtpUsername = "salong", EmailSmtpPassword = "smtp-secret",
                    EmailSubjectBooking = "Your booking at {2} has been received", EmailBodyBooking = "{6} {7}: {12} {10} {11} has been received",
                    EmailSubjectConfirm = "Your booking at {2} is confirmed", EmailBodyConfirm = "{6} {7}: {12} {10} {11} is confirmed",
                    EmailSubjectReject = "Your booking at {2} could not be accepted", EmailBodyReject = "{6} {7}: {10} {11} could not be accepted",
                    EmailSubjectDelete = "Your booking at {2} has been cancelled", EmailBodyDelete = "{6} {7}: {10} {11} has been cancelled"
                }
            });
            // A failed edit stops the caller here, since only one resource is sent.
            Assert.Contains("1 updated", response.Content.ReadAsStringAsync().Result);
        }

        public static int Service(int store, string name, int minutes, decimal price, int resource)
        {
            // Services are written to the table directly, and the resource link is inserted right
            // after, because the free-slot and booking calls go through that link.
            int id = Api.Scalar("INSERT INTO bokningskalendertjanster (butiksid, namn, pris, tid, beskrivning) VALUES (@s, @n, @p, @t, ''); SELECT CAST(scope_identity() AS int)",
                "@s", store, "@n", name, "@p", price, "@t", minutes).Value;
            Api.Scalar("INSERT INTO bokningskalenderresurser_bokningskalendertjanster (bokningskalenderresurserid, bokningskalendertjansterid) VALUES (@r, @t); SELECT 0", "@r", resource, "@t", id);
            return id;
        }

        /// <summary>A customer account registered by the web office; the number is its user name and customer number.</summary>
        public static int Customer(string number)
        {
            // Each call signs in a new office user, then registers the account with the given text
            // as its user name, phone number and customer number.
            using (var office = Api.SignedIn())
                Assert.Equal(HttpStatusCode.Created, office.Post("BookingCalendarUsers/Post",
                    new { Id = -1, Username = number, Password = "pw", Email = number + "@example.com", Firstname = "Karin", Lastname = "Kund", Telephone = number, CustomerNo = number }).StatusCode);
            // The id is read back by user name, because the register answer is only checked for
            // Created.
            return Api.Scalar("SELECT id FROM bokningskalenderanvandare WHERE anvandarnamn = @n", "@n", number).Value;
        }

        /// <summary>A booking of a service made in the web office for a customer account; its id.</summary>
        public static int WebBooking(Api api, int store, int resource, int service, int user, DateTime start) =>
            (int)Api.Read<JObject>(api.Post("BookingCalendarBookings/Post", new
            {
                StoreId = store, IsCreatedInWebOffice = true, StartTime = start, Resource = new { Id = resource }, Services = new[] { new { Id = service } }, User = new { Id = user }
            }))["Id"];

        public static string Text(string sql, params object[] nameValues)
        {
            using (var con = new SqlConnection(Api.Db))
            using (var cmd = new SqlCommand(sql, con))
            {
                for (int i = 0; i < nameValues.Length; i += 2)
                    cmd.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
                con.Open();
                // The as cast gives null for no row, a NULL, or a column that is not text.
                return cmd.ExecuteScalar() as string;
            }
        }

        /// <summary>Waits up to 20 s for a mail in the sink's maildir (HK_RUN/mail) that holds all the texts.</summary>
        public static string WaitForMail(params string[] texts)
        {
            // Only files under the maildir's new folder are searched; HK_RUN falls back to
            // /tmp/hk-run.
            string dir = Path.Combine(Environment.GetEnvironmentVariable("HK_RUN") ?? "/tmp/hk-run", "mail", "new");
            // 100 passes with 200 ms sleeps make about 20 seconds; each pass rereads every file,
            // because earlier mails stay in the folder.
            for (int i = 0; i < 100; i++)
            {
                if (Directory.Exists(dir))
                    foreach (var file in Directory.GetFiles(dir))
                    {
                        string mail = File.ReadAllText(file);
                        // A mail counts only when it holds every given text, so a unique address
                        // among the texts keeps another test's mail from matching.
                        if (texts.All(mail.Contains))
                            return mail;
                    }
                Thread.Sleep(200);
            }
            // An xUnit failure names the texts and the folder that was searched.
            throw new Xunit.Sdk.XunitException("No mail with " + string.Join(" / ", texts) + " in " + dir);
        }
    }
}
