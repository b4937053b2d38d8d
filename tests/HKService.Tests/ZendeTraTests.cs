/*
 * Calls IZendeTra methods directly, using the instance from Pos.ZendeTra(), and checks the results
 * with SQL queries against the till database. These tests share that database with the other tests
 * in the "till" collection, so each test keeps its own rows apart with values from Pos.Unique
 * instead of clearing tables. Store() supplies a small store with id 1, which the booking and the
 * temporary price also use as their store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRILEVIO.Enums;
using BRILEVIO.Models;
using ZendeTra;
using Xunit;

namespace HKService.Tests
{
    /// <summary>
    /// ZendeTra's own rules that the job tests do not reach, called directly against the POS
    /// database through the SQL Server stand-in.
    /// </summary>
    [Collection("till")]
    public class ZendeTraTests
    {
        /// <summary>
        /// A new object on each call, so no test sees changes another call made to it; its single
        /// storage spot is the default one.
        /// </summary>
        private static Store Store() => new Store
        {
            Id = 1,
            Name = "Butik",
            Region = new Region { Id = 1, Country = new Country { Id = 1 }, StorageSpots = new List<StorageSpot> { new StorageSpot { Id = 1, IsDefault = true } } }
        };

        [Fact]
        public void ChangeTablesAndTriggersAreCreatedOnceAndNoteChanges()
        {
            IZendeTra z = Pos.ZendeTra();
            // Makes sure kundregister_andrad exists, so the DROP below cannot fail.
            z.CreateMissingTables();
            // An older layout of the customers' change table, with a kundnr column, is replaced.
            Pos.Till("DROP TABLE kundregister_andrad");
            Pos.Till("CREATE TABLE kundregister_andrad (id int identity(1, 1), kundnr varchar(20), datum smalldatetime not null, datum_andrad smalldatetime not null)");
            // UpdateTables replaces the old layout: the kundnr column is gone and lopnrkund is
            // present.
            z.UpdateTables();
            Assert.Equal(0, Pos.Till("SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'kundregister_andrad' AND COLUMN_NAME = 'kundnr'"));
            Assert.Equal(1, Pos.Till("SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'kundregister_andrad' AND COLUMN_NAME = 'lopnrkund'"));
            // Calling these again must not throw on tables and triggers that already exist.
            z.UpdateTables();
            z.CreateMissingTables();
            z.CreateMissingTables();
            int k = Pos.Unique;
            PosData.Customer(k, "U" + k, "Ny", "Kund");
            // Exactly one change row for the new customer, keyed by its LopNr, shows that the
            // customer trigger fired once.
            Assert.Equal(1, Pos.Till("SELECT COUNT(*) FROM kundregister_andrad WHERE lopnrkund = @k", "@k", k));

            // A changed department's VAT code (percent) becomes the rate.
            int u = Pos.Unique;
            // Moms '12' is a percent; the check below expects the rate 1.12, that is 1 + 12/100.
            Pos.Till("INSERT INTO vargrupp (GruppID, Text, Konto, FKonto, IKonto, SPCSKonto, Moms, VMB, forsaljning) VALUES (@g, 'Frukt', '3000', '3001', '3002', '', '12', 'N', 1)", "@g", u);
            // Only departments changed within the last five minutes are returned, and the new one
            // must be among them.
            var changed = z.GetLatestChangedDepartments(DateTime.Now.AddMinutes(-5), Store());
            var department = Assert.Single(changed, d => d.GroupId == u);
            Assert.Equal(1.12m, department.StoreDepartmentVats[0].Vat.VatValue);
        }

        [Fact]
        public void ThePosApiCheckFailsForAFolderWithoutThePosProgram()
        {
            IZendeTra z = Pos.ZendeTra();
            // A folder without the POS program makes the API check return false instead of
            // throwing.
            Assert.False(z.CheckPCKassaApi("/nowhere"));
        }

        [Fact]
        public void ABookingFromHeadOfficeIsUpdatedRemovedAndThenIgnoredInTheTill()
        {
            IZendeTra z = Pos.ZendeTra();
            int u = Pos.Unique;
            Pos.Till("INSERT INTO kundregister (LopNr, KundNr, Fornamn) VALUES (@l, @k, 'Eva')", "@l", u, "@k", "K" + u);
            // The start is 10:30, so the first end is 11:15; moving the end to 60 minutes gives
            // the 11:30 checked below.
            var start = new DateTime(2031, 3, 4, 10, 30, 0);
            var booking = new BookingCalendarBooking
            {
                Id = 7, StoreId = 1, CustomerNo = "K" + u, StartTime = start, EndTime = start.AddMinutes(45),
                Contact = "0701234567 Eva", Note = "Klippning", Resource = new BookingCalendarResource { PCKassaId = 1 }
            };

            // Saved new, as the booking job test has it; what follows is the job test's reach no more.
            Assert.Equal(BookingCalendarBookingStatus.New, z.SetBooking(booking, Pos.PcKassaDir));
            // SetBooking writes the till's LopNr into PCKassaId, and the later calls use it to
            // find the same row.
            int lopNr = booking.PCKassaId;

            booking.EndTime = start.AddMinutes(60);
            Assert.Equal(BookingCalendarBookingStatus.Updated, z.SetBooking(booking, Pos.PcKassaDir));
            Assert.Equal("11:30", Pos.TillRows("SELECT SlutTid FROM bokkal WHERE LopNr = @l", "@l", lopNr).Single()["SlutTid"]);

            booking.IsRemoved = true;
            Assert.Equal(BookingCalendarBookingStatus.Deleted, z.SetBooking(booking, Pos.PcKassaDir));
            Assert.Equal(0, Pos.Till("SELECT COUNT(*) FROM bokkal WHERE LopNr = @l", "@l", lopNr));
            // Once the row is deleted, the same booking is ignored whether or not it is marked
            // removed; it is not saved again.
            Assert.Equal(BookingCalendarBookingStatus.Ignored, z.SetBooking(booking, Pos.PcKassaDir));
            booking.IsRemoved = false;
            Assert.Equal(BookingCalendarBookingStatus.Ignored, z.SetBooking(booking, Pos.PcKassaDir));

            booking.Resource = null;
            booking.PCKassaId = 0;
            // With no resource and no till id the booking cannot be placed, and SetBooking returns
            // Error.
            Assert.Equal(BookingCalendarBookingStatus.Error, z.SetBooking(booking, Pos.PcKassaDir));
        }

        [Fact]
        public void ATemporaryPriceForACustomerCategoryMakesTheCategoryOnce()
        {
            IZendeTra z = Pos.ZendeTra();
            int u = Pos.Unique;
            // Keeps the item number between 8000 and 8999; for example, u = 12345 gives 8345.
            PosData.Item(8000 + u % 1000, "CAT" + u, "Hjälm", -1, -1, 100m, 200m);
            var category = new ChainCustomerCategory { Name = "Klubb " + u, Note = "Cykelklubb", SPCSCode = "K1", DiscountCustomerNumber = "99", NoBonus = true };
            // Each call builds a new price, but all of them share one category object, so the
            // second call looks up the same category name.
            Func<TemporaryPrice> price = () => new TemporaryPrice
            {
                ChainItem = new ChainItem { ItemNumber = "CAT" + u }, ChainCustomerCategory = category, DateFrom = new DateTime(2030, 5, 1), Price = 150m, Text = "Klubbpris",
                TemporaryPriceStores = new List<TemporaryPriceStore> { new TemporaryPriceStore { StoreId = 1 } }
            };
            // The returned value is the LopNr of the new TillfalligtPris row.
            int first = z.SetTemporaryPrice(Pos.PcKassaDir, Store(), price());
            Assert.True(first > 0);
            var kategori = Pos.TillRows("SELECT * FROM KundKategori WHERE Kategori = @k", "@k", "Klubb " + u).Single();
            // NoBonus true is stored as 'J' in EjBonus.
            Assert.Equal("J", kategori["EjBonus"]);
            Assert.Equal("N", kategori["FBolag"]);
            Assert.Equal(Convert.ToInt32(kategori["LopNr"]), Pos.Till("SELECT KundKatLopNr FROM TillfalligtPris WHERE LopNr = @l", "@l", first));

            // The second price finds the category the till has, and its own id comes back.
            Assert.NotEqual(first, z.SetTemporaryPrice(Pos.PcKassaDir, Store(), price()));
            // The second price reuses the category the till already has instead of adding a second
            // row with that name.
            Assert.Equal(1, Pos.Till("SELECT COUNT(*) FROM KundKategori WHERE Kategori = @k", "@k", "Klubb " + u));
            Assert.Equal(2, Pos.Till("SELECT COUNT(*) FROM TillfalligtPris WHERE KundKatLopNr = @c", "@c", Convert.ToInt32(kategori["LopNr"])));
            // An open-ended price lasts to the end of the till's dates.
            Assert.Equal(9999, Convert.ToDateTime(Pos.TillRows("SELECT TillDatum FROM TillfalligtPris WHERE LopNr = @l", "@l", first).Single()["TillDatum"]).Year);
        }
    }
}
