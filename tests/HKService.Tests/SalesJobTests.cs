using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace HKService.Tests
{
    /// <summary>
    /// The jobs that bring the till's sales to head office: receipts after the last one head
    /// office has, missing receipts, invoices after the last one, missing invoices.
    /// </summary>
    [Collection("till")]
    public class SalesJobTests
    {
        private static List<int> HkSales(int storeId) =>
            Pos.HkRows("SELECT kvittonr FROM forsaljning WHERE butiksid = @s", "@s", storeId).Select(r => Convert.ToInt32(r["kvittonr"])).OrderBy(x => x).ToList();

        /// <summary>A till with a department and an item; its departments are at head office.</summary>
        private static Till TillWithGoods()
        {
            Till.ClearTill();
            var till = Till.Create();
            PosData.Department(10, "Frukt");
            PosData.Item(1001, "A-" + Pos.Unique, "Äpple", 10, -1, 4m, 10m);
            till.Sync("SyncItemsAndDepartments", "SyncDepartments");
            return till;
        }

        [Fact]
        public void ReceiptsAfterTheLastOneGoToHeadOfficeWithTheirItemsAndPayments()
        {
            var till = TillWithGoods();
            PosData.ReceiptRow(1, 1, "1001", 10, 16m, 4m, 2);
            Pos.Till("INSERT INTO KB_Korttrans (forsnr, Belopp) VALUES (1, 20)");
            PosData.ReceiptRow(2, 2, "grupp--", 10, 40m, 10m, 1);

            till.Run("SalesLogging", null, null);
            Assert.Equal(new[] { 1, 2 }, HkSales(till.StoreId));
            var payments = Pos.HkRows("SELECT b.betalningsmetodid, b.summa FROM betalningstyp b JOIN forsaljning f ON b.forsaljningid = f.id WHERE f.butiksid = @s AND f.kvittonr = 1", "@s", till.StoreId);
            Assert.Contains(payments, p => Convert.ToInt32(p["betalningsmetodid"]) == 2 && Convert.ToDecimal(p["summa"]) == 20m);
            // The receipt's item came along.
            Assert.Equal(1, Pos.Hk("SELECT COUNT(*) FROM artiklarbutik a JOIN varugrupperbutik v ON a.varugrupp = v.id WHERE v.kundid = @s AND a.varukod = 1001", "@s", till.StoreId));

            // Next time only the receipts after head office's last one go: head office's copy of
            // receipt 1 is numbered 0, so receipt 1 would come again if it were sent.
            PosData.ReceiptRow(3, 3, "1001", 10, 8m, 2m, 1);
            Pos.Hk("UPDATE forsaljning SET kvittonr = 0 WHERE butiksid = @s AND kvittonr = 1; SELECT 0", "@s", till.StoreId);
            till.Run("SalesLogging", null, null);
            Assert.Equal(new[] { 0, 2, 3 }, HkSales(till.StoreId));
        }

        [Fact]
        public void MissingReceiptsAreSentOrRegisteredAsMissing()
        {
            var till = TillWithGoods();
            PosData.ReceiptRow(1, 1, "1001", 10, 8m, 2m, 1);
            PosData.ReceiptRow(3, 3, "1001", 10, 8m, 2m, 1);
            PosData.ReceiptRow(5, 5, "grupp--", 10, 8m, 2m, 1);
            till.Run("SalesLogging", null, null);
            Assert.Equal(new[] { 1, 3, 5 }, HkSales(till.StoreId));

            // Receipt 2 turns up in the till late; receipt 4 never existed there.
            PosData.ReceiptRow(2, 2, "1001", 10, 8m, 2m, 1);
            till.Run("CheckForMissingReciepts", till.StoreId);
            Assert.Equal(new[] { 1, 2, 3, 5 }, HkSales(till.StoreId));
            Assert.Equal(new[] { 4 }, Pos.HkRows("SELECT kvittonr FROM saknadekvitton WHERE butiksid = @s", "@s", till.StoreId).Select(r => Convert.ToInt32(r["kvittonr"])));
        }

        [Fact]
        public void InvoicesAfterTheLastOneGoToHeadOfficeAsNegativeReceipts()
        {
            var till = TillWithGoods();
            PosData.Customer(7, "K7", "Eva", "Ek");
            PosData.Invoice(1, 1, "1001", 10, 80m, 20m, 10, 7);
            PosData.Invoice(2, 2, "grupp--", 10, 40m, 10m, 1);

            till.Run("InvoiceSalesLogging", null, null);
            Assert.Equal(new[] { -2, -1 }, HkSales(till.StoreId));
            Assert.NotNull(Pos.HkRows("SELECT kundid FROM forsaljning WHERE butiksid = @s AND kvittonr = -1", "@s", till.StoreId).Single()["kundid"]);

            // Next time only the invoices after head office's last one go (invoice 1 is numbered 0
            // at head office, so it would come again if it were sent).
            PosData.Invoice(3, 3, "1001", 10, 8m, 2m, 1);
            Pos.Hk("UPDATE forsaljning SET kvittonr = 0 WHERE butiksid = @s AND kvittonr = -1; SELECT 0", "@s", till.StoreId);
            till.Run("InvoiceSalesLogging", null, null);
            Assert.Equal(new[] { -3, -2, 0 }, HkSales(till.StoreId));
        }

        [Fact]
        public void MissingInvoicesAreSentOrRegisteredWithTheReason()
        {
            var till = TillWithGoods();
            PosData.Invoice(1, 1, "1001", 10, 8m, 2m, 1);
            PosData.Invoice(3, 3, "1001", 10, 8m, 2m, 1);
            PosData.Invoice(6, 6, "1001", 10, 8m, 2m, 1);
            // Invoice 4 has a header and no rows.
            Pos.Till("INSERT INTO Faktura (LopNr, Nr, Datum, FDatum, Sign, TerminalID, Utskriven, Fakturerad, Status) VALUES (4, 4, '2020-01-01', '2020-01-01', 'AB', '1', 'J', 'J', 'OB')");
            till.Run("InvoiceSalesLogging", null, null);
            Assert.Equal(new[] { -6, -3, -1 }, HkSales(till.StoreId));

            // Invoice 2 turns up late; 5 never existed in the till.
            PosData.Invoice(2, 2, "1001", 10, 8m, 2m, 1);
            till.Run("CheckForMissingInvoices", null, null);
            Assert.Equal(new[] { -6, -3, -2, -1 }, HkSales(till.StoreId));
            var missing = Pos.HkRows("SELECT fakturanr, kommentar FROM saknadefakturor WHERE butiksid = @s", "@s", till.StoreId);
            var four = Assert.Single(missing);
            Assert.Equal(4, Convert.ToInt32(four["fakturanr"]));
            Assert.Contains("har inga fakturarader", (string)four["kommentar"]);
        }
    }
}
