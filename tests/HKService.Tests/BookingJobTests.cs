/*
 * Runs the till's booking-calendar jobs from start to finish and checks the rows that each side
 * ends up with. Each test clears the till, creates a new one, and seeds users, schedules or
 * bookings through PosData or raw SQL. It then runs one named job with till.Sync and queries the
 * till and head-office tables to see what was sent, received and confirmed. User ids are offset
 * from Pos.Unique so rows from other tests do not collide. The shared "till" collection keeps
 * xUnit from running these tests in parallel with the other classes that use the till.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace HKService.Tests
{
    /// <summary>
    /// The booking-calendar jobs: the till's bookable staff and their schedules to head office,
    /// and bookings both ways.
    /// </summary>
    [Collection("till")]
    public class BookingJobTests
    {
        /// <summary>
        /// Ten days after today's UTC date, so the bookings made below fall in the future. It is
        /// static, so it is computed once for the class, not once per test.
        /// </summary>
        private static readonly DateTime Day = DateTime.UtcNow.Date.AddDays(10);

        [Fact]
        public void BookableStaffAndTheirSchedulesGoToHeadOffice()
        {
            Till.ClearTill();
            var till = Till.Create();
            // Three consecutive user ids. Only a and b are made bookable, so c shows that a user
            // who is not bookable is left out of the resources.
            int a = 100000 + Pos.Unique, b = a + 1, c = a + 2;
            PosData.User(a, "lisa" + a, "Lisa Larsson", "LL", bookable: true);
            PosData.User(b, "maja" + a, "Maja Mill", "MM", bookable: true);
            PosData.User(c, "olle" + a, "Olle Ek", "OE");

            till.Sync("SyncResource");
            var resources = Pos.HkRows("SELECT id, pckassaid, namn FROM bokningskalenderresurser WHERE butiksid = @s ORDER BY pckassaid", "@s", till.StoreId);
            // Ordering by pckassaid makes the expected sequence exact. c's absence from it shows
            // that only bookable users become resources.
            Assert.Equal(new[] { a, b }, resources.Select(r => Convert.ToInt32(r["pckassaid"])));
            Assert.Equal("Lisa Larsson", resources[0]["namn"]);

            // Schedules: the first run sends them all.
            var month = DateTime.Today.AddMonths(1);
            // Covers days Start 0 to Slut 5 of next month. The assertions below read this row back
            // at head office as running from the 1st to the 5th of that month.
            Pos.Till("INSERT INTO Bemanning (LopNr, AnvID, Ar, Manad, Start, Slut, StartTid, SlutTid) VALUES (@l, @a, @y, @m, 0, 5, '09:00', '17:00')", "@l", a, "@a", a, "@y", month.Year, "@m", month.Month);
            Pos.Till("INSERT INTO Bemanning (LopNr, AnvID, Ar, Manad, Start, Slut, StartTid, SlutTid) VALUES (@l, @a, @y, @m, 9, 12, '12:00', '18:00')", "@l", b, "@a", b, "@y", month.Year, "@m", month.Month);
            // This row belongs to user a but is dated January 2001. The result below has just one
            // row for a, so this old schedule is not sent.
            Pos.Till("INSERT INTO Bemanning (LopNr, AnvID, Ar, Manad, Start, Slut, StartTid, SlutTid) VALUES (@l, @a, 2001, 1, 0, 5, '09:00', '17:00')", "@l", c, "@a", a);
            till.Sync("SyncResourceSchedule");
            var schedules = Pos.HkRows("SELECT s.pckassaid, s.startdatum, s.slutdatum, s.starttid FROM bokningskalenderresurser_schema s JOIN bokningskalenderresurser r ON s.resursid = r.id WHERE r.butiksid = @s ORDER BY s.pckassaid", "@s", till.StoreId);
            Assert.Equal(new[] { a, b }, schedules.Select(s => Convert.ToInt32(s["pckassaid"])));
            Assert.Equal(new DateTime(month.Year, month.Month, 1), Convert.ToDateTime(schedules[0]["startdatum"]).Date);
            Assert.Equal(new DateTime(month.Year, month.Month, 5), Convert.ToDateTime(schedules[0]["slutdatum"]).Date);
            // The job records when it ran in the till's settings. The five-minute window allows
            // for a slow run.
            Assert.True((DateTime.UtcNow - till.Settings().LastResourceScheduleSync).TotalMinutes < 5);

            // Then the changes the till noted: one schedule changed, one removed. Head office's
            // confirmation clears them from the till's change list.
            Pos.Till("DELETE FROM Bemanning_andrad");
            // The change list was emptied just above, so this update and the delete below are the
            // only noted changes the next run can send.
            Pos.Till("UPDATE Bemanning SET StartTid = '10:00' WHERE LopNr = @l", "@l", a);
            Pos.Till("DELETE FROM Bemanning WHERE LopNr = @l", "@l", b);
            till.Sync("SyncResourceSchedule");
            schedules = Pos.HkRows("SELECT s.pckassaid, s.starttid FROM bokningskalenderresurser_schema s JOIN bokningskalenderresurser r ON s.resursid = r.id WHERE r.butiksid = @s ORDER BY s.pckassaid", "@s", till.StoreId);
            // b's schedule is gone and a's shows the new start time, so the run sent both the
            // change and the removal. The zero count below shows that the confirmation emptied
            // Bemanning_andrad.
            Assert.Equal(new[] { a }, schedules.Select(s => Convert.ToInt32(s["pckassaid"])));
            Assert.Equal("10:00", schedules[0]["starttid"]);
            Assert.Equal(0, Pos.Till("SELECT COUNT(*) FROM Bemanning_andrad"));
        }

        [Fact]
        public void BookingsGoBothWays()
        {
            Till.ClearTill();
            var till = Till.Create();
            // A different base from the first test's 100000 keeps the user ids of the two tests
            // apart.
            int a = 200000 + Pos.Unique;
            PosData.User(a, "lisa" + a, "Lisa Larsson", "LL", bookable: true);
            till.Sync("SyncResource");
            // The head-office id of the resource the job made for user a. The web booking below
            // refers to it.
            int resource = Pos.Hk("SELECT id FROM bokningskalenderresurser WHERE butiksid = @s AND pckassaid = @a", "@s", till.StoreId, "@a", a).Value;

            // A booking of an hour's service made in the web office (no action makes services), and
            // one made in the till.
            int service = Pos.Hk("INSERT INTO bokningskalendertjanster (butiksid, namn, pris, tid, beskrivning) VALUES (@s, 'Klippning', 300, 60, ''); SELECT CAST(scope_identity() AS int)", "@s", till.StoreId).Value;
            // Posted as the web office posts it, with no end time given. The cast reads the new
            // booking's Id from the JSON reply so it can be matched after the sync.
            int web = (int)Pos.Read<JObject>(Pos.HkPost("BookingCalendarBookings/Post", new
            {
                StoreId = till.StoreId, IsCreatedInWebOffice = true, StartTime = Day.AddHours(9), CustomerNo = "W1", Contact = "Karin 0701",
                Resource = new { Id = resource }, Services = new[] { new { Id = service } }
            }))["Id"];
            // LopNr 900 marks the till's own booking so later queries can tell it from the one
            // that arrives. Datum is stored as yyyy-MM-dd text on the day after Day.
            Pos.Till("INSERT INTO bokkal (LopNr, anvid, Datum, StartTid, SlutTid, bokflik, MobilNamn, Notering) VALUES (900, @a, @d, '13:00', '14:00', 1, 'Per 0702', 'Färg')",
                "@a", a, "@d", Day.AddDays(1).ToString("yyyy-MM-dd"));

            // One run both pulls the web booking into bokkal and pushes LopNr 900 to head office.
            till.Sync("SyncBookings");

            // The web booking is in the till, and head office knows its number there.
            var row = Pos.TillRows("SELECT * FROM bokkal WHERE LopNr <> 900").Single();
            Assert.Equal(a, Convert.ToInt32(row["anvid"]));
            Assert.Equal(Day.ToString("yyyy-MM-dd"), row["Datum"]);
            Assert.Equal("09:00", row["StartTid"]);
            Assert.Equal("Karin 0701", row["MobilNamn"]);
            // Head office's pckassaid for the web booking equals the LopNr the till gave it on
            // arrival.
            Assert.Equal(Convert.ToInt32(row["LopNr"]), Pos.Hk("SELECT pckassaid FROM bokningskalenderbokningar WHERE id = @w", "@w", web));

            // The till's booking is at head office.
            var posted = Pos.HkRows("SELECT b.start, b.slut, b.kontakt, b.borttagen FROM bokningskalenderbokningar b WHERE b.resursid = @r AND b.pckassaid = 900", "@r", resource).Single();
            // The till row's Datum plus StartTid, 13:00 on the day after Day, becomes head
            // office's start.
            Assert.Equal(Day.AddDays(1).AddHours(13), Convert.ToDateTime(posted["start"]));
            Assert.Equal("Per 0702", posted["kontakt"]);

            // Deleted in the till: removed at head office.
            Pos.Till("DELETE FROM bokkal WHERE LopNr = 900");
            till.Sync("SyncBookings");
            // Head office keeps the row and sets borttagen rather than deleting it. The till's
            // bokkal_borttagen list is then empty.
            Assert.True(Convert.ToBoolean(Pos.HkRows("SELECT borttagen FROM bokningskalenderbokningar WHERE resursid = @r AND pckassaid = 900", "@r", resource).Single()["borttagen"]));
            Assert.Equal(0, Pos.Till("SELECT COUNT(*) FROM bokkal_borttagen"));
            Assert.True((DateTime.UtcNow - till.Settings().LastPartialBookingSync).TotalMinutes < 5);
        }
    }
}
