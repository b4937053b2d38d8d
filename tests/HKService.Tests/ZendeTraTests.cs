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
    /// ZendeTra's own rules that the till service's jobs do not reach, against the POS database
    /// through the SQL Server stand-in.
    /// </summary>
    [Collection("till")]
    public class ZendeTraTests
    {
        public static Store Store(int id = 1) => new Store
        {
            Id = id,
            Name = "Butik",
            Region = new Region { Id = 1, Country = new Country { Id = 1 }, StorageSpots = new List<StorageSpot> { new StorageSpot { Id = 1, IsDefault = true } } }
        };

        [Fact]
        public void ChangeTablesAndTriggersAreCreatedOnceAndNoteChanges()
        {
            IZendeTra z = Pos.ZendeTra();
            z.CreateMissingTables();
            // An older layout of the customers' change table, with a kundnr column, is replaced.
            Pos.Till("DROP TABLE kundregister_andrad");
            Pos.Till("CREATE TABLE kundregister_andrad (id int identity(1, 1), kundnr varchar(20), datum smalldatetime not null, datum_andrad smalldatetime not null)");
            z.UpdateTables();
            Assert.Equal(0, Pos.Till("SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'kundregister_andrad' AND COLUMN_NAME = 'kundnr'"));
            Assert.Equal(1, Pos.Till("SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'kundregister_andrad' AND COLUMN_NAME = 'lopnrkund'"));
            z.UpdateTables();
            z.CreateMissingTables();
            z.CreateMissingTables();
            int k = Pos.Unique;
            PosData.Customer(k, "U" + k, "Ny", "Kund");
            Assert.Equal(1, Pos.Till("SELECT COUNT(*) FROM kundregister_andrad WHERE lopnrkund = @k", "@k", k));
            foreach (var t in new[] { "kundregister_andrad", "levreg_andrad", "vargrupp_andrad", "Bemanning_andrad" })
                Assert.NotNull(Pos.Till("SELECT COUNT(*) FROM " + t));

            int u = Pos.Unique;
            Pos.Till("INSERT INTO vargrupp (GruppID, Text, Konto, FKonto, IKonto, SPCSKonto, Moms, VMB, forsaljning) VALUES (@g, 'Frukt', '3000', '3001', '3002', '', '12', 'N', 1)", "@g", u);
            Assert.Equal(1, Pos.Till("SELECT COUNT(*) FROM vargrupp_andrad WHERE gruppid = @g", "@g", u));
            Pos.Till("INSERT INTO Bemanning (LopNr, AnvID, Ar, Manad, Start, Slut, StartTid, SlutTid) VALUES (@l, 1, 2030, 1, 0, 5, '09:00', '17:00')", "@l", u);
            Pos.Till("UPDATE Bemanning SET Slut = 6 WHERE LopNr = @l", "@l", u);
            Pos.Till("DELETE FROM Bemanning WHERE LopNr = @l", "@l", u);
            Assert.Equal(new[] { "I", "U", "D" }, Pos.TillRows("SELECT Action FROM Bemanning_andrad WHERE LopNrBemanning = @l ORDER BY Id", "@l", u).Select(r => ((string)r["Action"]).Trim()));

            var changed = z.GetLatestChangedDepartments(DateTime.Now.AddMinutes(-5), Store());
            var department = Assert.Single(changed, d => d.GroupId == u);
            Assert.Equal(1.12m, department.StoreDepartmentVats[0].Vat.VatValue);
        }

        [Fact]
        public void TheDemoCheckReadsTheRegistration()
        {
            IZendeTra z = Pos.ZendeTra();
            Assert.False(z.IsDLR());
            Assert.True(z.CheckPCKassaApi(Pos.PcKassaDir));
            Assert.False(z.CheckPCKassaApi("/nowhere"));
            Assert.False(z.IsSharpCustomer(Pos.PcKassaDir));
        }

        [Fact]
        public void BookingsFromHeadOfficeAreSavedUpdatedAndRemovedInTheTill()
        {
            IZendeTra z = Pos.ZendeTra();
            int u = Pos.Unique;
            Pos.Till("INSERT INTO kundregister (LopNr, KundNr, Fornamn) VALUES (@l, @k, 'Eva')", "@l", u, "@k", "K" + u);
            var start = new DateTime(2031, 3, 4, 10, 30, 0);
            var booking = new BookingCalendarBooking
            {
                Id = 7, StoreId = 1, CustomerNo = "K" + u, StartTime = start, EndTime = start.AddMinutes(45),
                Contact = "0701234567 Eva", Note = "Klippning", Resource = new BookingCalendarResource { PCKassaId = 1 }
            };

            Assert.Equal(BookingCalendarBookingStatus.New, z.SetBooking(booking, Pos.PcKassaDir));
            int lopNr = booking.PCKassaId;
            var row = Pos.TillRows("SELECT * FROM bokkal WHERE LopNr = @l", "@l", lopNr).Single();
            Assert.Equal("2031-03-04", row["Datum"]);
            Assert.Equal("10:30", row["StartTid"]);
            Assert.Equal("11:15", row["SlutTid"]);
            Assert.Equal(u, Convert.ToInt32(row["LopNrKund"]));
            Assert.Equal("0701234567 Eva", row["MobilNamn"]);

            booking.EndTime = start.AddMinutes(60);
            Assert.Equal(BookingCalendarBookingStatus.Updated, z.SetBooking(booking, Pos.PcKassaDir));
            Assert.Equal("11:30", Pos.TillRows("SELECT SlutTid FROM bokkal WHERE LopNr = @l", "@l", lopNr).Single()["SlutTid"]);

            z.GetDeletedBookings();
            booking.IsRemoved = true;
            Assert.Equal(BookingCalendarBookingStatus.Deleted, z.SetBooking(booking, Pos.PcKassaDir));
            Assert.Equal(0, Pos.Till("SELECT COUNT(*) FROM bokkal WHERE LopNr = @l", "@l", lopNr));
            Assert.Equal(BookingCalendarBookingStatus.Ignored, z.SetBooking(booking, Pos.PcKassaDir));
            booking.IsRemoved = false;
            Assert.Equal(BookingCalendarBookingStatus.Ignored, z.SetBooking(booking, Pos.PcKassaDir));

            // The till noted the deletion; it is handed out once.
            Assert.Contains(lopNr, z.GetDeletedBookings());
            Assert.DoesNotContain(lopNr, z.GetDeletedBookings());

            booking.Resource = null;
            booking.PCKassaId = 0;
            Assert.Equal(BookingCalendarBookingStatus.Error, z.SetBooking(booking, Pos.PcKassaDir));
        }

        [Fact]
        public void ATemporaryPriceForACustomerCategoryMakesTheCategoryOnce()
        {
            IZendeTra z = Pos.ZendeTra();
            int u = Pos.Unique;
            PosData.Item(8000 + u % 1000, "CAT" + u, "Hjälm", -1, -1, 100m, 200m);
            var category = new ChainCustomerCategory { Name = "Klubb " + u, Note = "Cykelklubb", SPCSCode = "K1", DiscountCustomerNumber = "99", NoBonus = true };
            Func<TemporaryPrice> price = () => new TemporaryPrice
            {
                ChainItem = new ChainItem { ItemNumber = "CAT" + u }, ChainCustomerCategory = category, DateFrom = new DateTime(2030, 5, 1), Price = 150m, Text = "Klubbpris",
                TemporaryPriceStores = new List<TemporaryPriceStore> { new TemporaryPriceStore { StoreId = 1 } }
            };
            int first = z.SetTemporaryPrice(Pos.PcKassaDir, Store(), price());
            Assert.True(first > 0);
            var kategori = Pos.TillRows("SELECT * FROM KundKategori WHERE Kategori = @k", "@k", "Klubb " + u).Single();
            Assert.Equal("J", kategori["EjBonus"]);
            Assert.Equal("N", kategori["FBolag"]);
            Assert.Equal(Convert.ToInt32(kategori["LopNr"]), Pos.Till("SELECT KundKatLopNr FROM TillfalligtPris WHERE LopNr = @l", "@l", first));

            // The second price finds the category the till has.
            z.SetTemporaryPrice(Pos.PcKassaDir, Store(), price());
            Assert.Equal(1, Pos.Till("SELECT COUNT(*) FROM KundKategori WHERE Kategori = @k", "@k", "Klubb " + u));
            Assert.Equal(2, Pos.Till("SELECT COUNT(*) FROM TillfalligtPris WHERE KundKatLopNr = @c", "@c", Convert.ToInt32(kategori["LopNr"])));
            // An open-ended price lasts to the end of the till's dates.
            Assert.Equal(9999, Convert.ToDateTime(Pos.TillRows("SELECT TillDatum FROM TillfalligtPris WHERE LopNr = @l", "@l", first).Single()["TillDatum"]).Year);
        }

        [Fact]
        public void TheTillsSmsSettingsAreRead()
        {
            IZendeTra z = Pos.ZendeTra();
            Pos.Till("DELETE FROM SMSInst");
            Assert.Null(z.GetSMSInfo());
            Pos.Till("INSERT INTO SMSInst (Aktiv, Avsandare, Meddelande) VALUES ('J', 'Salongen', 'Välkommen!')");
            var sms = z.GetSMSInfo();
            Assert.True(sms.Active);
            Assert.Equal("Salongen", sms.Sender);
            Assert.Equal("Välkommen!", sms.Message);
        }
    }
}
