/*
 * Checks that the delivery-note job turns head-office delivery notes into supplier orders in the
 * till. Note and Row insert a note and its lines. The test gives the till a department, a supplier
 * and items whose numbers match the note lines, and adds frame rows to the bike line. It also adds
 * a second note whose item the till lacks. After one sync it reads LevBest, LevBestRad and
 * LevBestRadUnik, then asks head office which of the store's notes are still open.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace HKService.Tests
{
    /// <summary>Delivery notes from head office become supplier orders in the till.</summary>
    [Collection("till")]
    public class DeliveryJobTests
    {
        /// <summary>
        /// Inserts a note with hamtadtid NULL and skapadtid set to now, and returns its new id
        /// through scope_identity.
        /// </summary>
        private static int Note(int store, string number) =>
            Pos.Hk("INSERT INTO butikleverantorsbestallning (butiksid, leveransnummer, hamtadtid, skapadtid) VALUES (@s, @n, NULL, @c); SELECT CAST(scope_identity() AS int)",
                "@s", store, "@n", number, "@c", DateTime.UtcNow).Value;

        /// <summary>
        /// Inserts one note line with unit 1 and a fixed bar code. buy may be null and is passed
        /// through Pos.Typed with SqlDbType.Money, and the new line's id is returned.
        /// </summary>
        private static int Row(int note, int department, int supplier, string number, string name, decimal quantity, decimal? buy, decimal sell) =>
            Pos.Hk("INSERT INTO butikleverantorsbestallningrader (butikleverantorsbestallningid, varugrupperregionid, leverantorerregionid, enheterid, artikelnummer, benamning, inpris, utpris, streckkod, antal) " +
                   "VALUES (@b, @v, @l, 1, @a, @n, @i, @u, '7350000000001', @q); SELECT CAST(scope_identity() AS int)",
                "@b", note, "@v", department, "@l", supplier, "@a", number, "@n", name, "@i", Pos.Typed(System.Data.SqlDbType.Money, buy), "@u", sell, "@q", quantity).Value;

        [Fact]
        public void DeliveryNotesWhoseItemsTheTillHasBecomeSupplierOrders()
        {
            Till.ClearTill();
            var till = Till.Create();
            int u = Pos.Unique;
            int bikes = ChainJobTests.ChainDepartment(till, "City");
            int supplier = Pos.Hk("INSERT INTO leverantorerregion (nummer, namn, valuta) VALUES ('L1', 'Crescent', @v); SELECT CAST(scope_identity() AS int)", "@v", till.CurrencyId).Value;
            PosData.Department(10, "Cyklar");
            PosData.Supplier(3, "L1", "Crescent");
            // The item numbers C- and P- match the note lines, so the order rows below carry codes
            // 7001 and 7002.
            PosData.Item(7001, "C-" + u, "Elis", 10, 3, 4000m, 8000m);
            PosData.Item(7002, "P-" + u, "Ringklocka", 10, 3, 40m, 80m);

            string number = "F" + u;
            int note = Note(till.StoreId, number);
            int bikeRow = Row(note, bikes, supplier, "C-" + u, "Crescent Elis", 2m, 4500m, 8990m);
            // A null buy price appears in the till as Inpris 0, which is asserted below.
            Row(note, bikes, supplier, "P-" + u, "Ringklocka", 5m, null, 99m);
            // Two frame rows on the bike line. These become the LevBestRadUnik rows checked at the
            // end.
            foreach (var frame in new[] { "WCR1001", "WCR1002" })
                Pos.Hk("INSERT INTO butikleverantorsbestallningraderunik (butikleverantorsbestallningarraderid, ramnummer, forsakringsnummer, serienummer, nyckelnummer, farg, marke, model, typ, nyckelbricka) VALUES (@r, @f, 'F1', 'S1', 'N1', 'Blå', 'Crescent', 'Elis', 'Dam', 'B1'); SELECT 0",
                    "@r", bikeRow, "@f", frame);
            // A note with an item the till does not have.
            int unknown = Note(till.StoreId, "G" + u);
            // "X-" matches no till item, so this note is expected to stay open.
            Row(unknown, bikes, supplier, "X-" + u, "Okänd", 1m, 10m, 20m);

            till.Sync("SyncDeliveryNotes");

            // Single: only the first note becomes an order. Its delivery number goes into
            // Notering, and supplier L1 into the till's LevID 3.
            var order = Pos.TillRows("SELECT * FROM LevBest").Single();
            Assert.Equal(number, order["Notering"]);
            Assert.Equal(3, Convert.ToInt32(order["LevID"]));
            Assert.Equal("N", order["Betald"]);
            var rows = Pos.TillRows("SELECT * FROM LevBestRad WHERE LopNrLevBest = @l ORDER BY VaruKod", "@l", Convert.ToInt32(order["LopNr"]));
            Assert.Equal(new[] { "7001", "7002" }, rows.Select(r => ((string)r["VaruKod"]).Trim()));
            Assert.Equal(2m, Convert.ToDecimal(rows[0]["Antal"]));
            // The prices come from the note (4500 and 8990), not from the till item's 4000 and
            // 8000.
            Assert.Equal(4500m, Convert.ToDecimal(rows[0]["Inpris"]));
            Assert.Equal(8990m, Convert.ToDecimal(rows[0]["Pris"]));
            Assert.Equal("Crescent Elis", rows[0]["Beskrivning"]);
            Assert.Equal(0m, Convert.ToDecimal(rows[1]["Inpris"]));
            var frames = Pos.TillRows("SELECT Ramnummer, Farg FROM LevBestRadUnik WHERE LopNrLevBestRad = @r ORDER BY Ramnummer", "@r", Convert.ToInt32(rows[0]["LopNr"]));
            Assert.Equal(new[] { "WCR1001", "WCR1002" }, frames.Select(f => (string)f["Ramnummer"]));
            Assert.Equal("Blå", frames[0]["Farg"]);

            // The note is marked delivered; the one the till could not take stays open.
            var open = Pos.Read<JArray>(Pos.HkGet("Delivery/?storeid=" + till.StoreId));
            // Only note G is left among the open notes; F was marked delivered.
            Assert.Equal(new[] { "G" + u }, open.Select(n => (string)n["DeliveryNumber"]));
        }
    }
}
