/*
 * Drives the till-facing sales endpoints with receipts built by SalesStore and checks the stored
 * rows directly with SQL. SalesStore.Create sets up a fresh store with one department and one item
 * through the store endpoints. Row, Sale, Customer and Pay build the anonymous objects posted to
 * Sales/Post, and Sql runs queries with the store id written in. Positive sale numbers are
 * receipts and negative ones are invoices, as the last-number, missing-invoice and refused-sale
 * tests show. The tests cover stored rows, statistics, refusals recorded as missing,
 * missing-number bookkeeping, old receipts and the SaveSales branches.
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
    /// A store with one department (till group 10) and one item (till item code 501) posted as the
    /// till posts them, and receipts shaped as HKService posts them (List of BRILEVIO.Models.Sales).
    /// </summary>
    public class SalesStore
    {
        /// <summary>
        /// Create sets Store. A SalesStore made with plain new has no store and works only with
        /// calls that pass a storeId, as SaveSalesLogsASaleWithoutStore does.
        /// </summary>
        public TestStore Store;
        public int DepartmentId, ItemId;
        /// <summary>
        /// Group and ItemCode are the till's own numbers; DepartmentId and ItemId are the
        /// head-office ids read back after posting them.
        /// </summary>
        public const int Group = 10, ItemCode = 501;
        /// <summary>
        /// The default sale date and register date; LastSales queries a window around this day.
        /// </summary>
        public static readonly DateTime Day = new DateTime(2023, 4, 12, 12, 0, 0);

        /// <summary>
        /// Posts the department and the item as the till would, pricing the item at twice buyPrice
        /// (20 gives 40), then reads back their head-office ids. .Value throws if the item row was
        /// not made.
        /// </summary>
        public static SalesStore Create(Api api, decimal buyPrice = 20, DateTime? delivered = null)
        {
            var s = new SalesStore { Store = TestStore.Create() };
            api.Post("StoreDepartments/Post", new[] { TillData.Department(s.Store, Group, "Skor") });
            api.Post("StoreItems/Post", new[] { TillData.Item(s.Store, Group, ItemCode, "SKO-1", "Sko svart", 2 * buyPrice, 1, "7310000000001", delivered) });
            s.DepartmentId = TillData.DepartmentId(s.Store, Group);
            s.ItemId = Api.Scalar("SELECT id FROM artiklarbutik WHERE varugrupp = @d AND varukod = @v", "@d", s.DepartmentId, "@v", ItemCode).Value;
            return s;
        }

        /// <summary>
        /// Builds one sale row with VAT at 25 on the net amount, so SalesVatAmount is net / 4 (50
        /// gives 12.5). With withItem false the row carries no SalesItem.
        /// </summary>
        public object Row(decimal net, decimal qty, decimal buyPrice, bool withItem = true, int group = Group, int itemCode = ItemCode, decimal stock = 3) => new
        {
            GruppId = group, SalesId = -1, Name = "Skor", Vat = 25m, SalesNetAmount = net, SalesVatAmount = net / 4, SalesQty = qty, Discount = 0m, BuyPrice = buyPrice,
            SalesItem = withItem ? new { Id = -1, ItemId = itemCode, ItemNumber = "SKO-1", Barcode = "7310000000001", Description = "Sko svart", BuyPrice = buyPrice, SellPrice = net, StorageAmount = stock } : null
        };

        /// <summary>
        /// Id -1 marks a new sale, and number is the receipt number (negative for an invoice). day
        /// falls back to Day and storeId falls back to Store.Id.
        /// </summary>
        public object Sale(int number, object[] rows, object customer = null, object[] payments = null, DateTime? day = null, int? storeId = null) => new
        {
            Id = -1, StoreId = storeId ?? Store.Id, SalesDate = day ?? Day, CashRegisterDate = day ?? Day, Clerk = "AB ", TerminalId = "1", ReceiptNumber = number,
            StoreCustomer = customer, Payments = payments, SalesDepartments = rows
        };

        public object Customer(string number, string city = "Lund") => new { StoreId = Store.Id, CustomerNumber = number, FirstName = "Eva", LastName = "Ek", City = city };

        public static object Pay(int method, decimal amount) => new { PaymentMethod = method, Amount = amount };

        public int? Sql(string sql, params object[] nameValues) =>
            Api.Scalar(sql.Replace("@store", Store.Id.ToString()), nameValues);
    }

    public class SalesTests
    {
        [Fact]
        public void ReceiptsAndAnInvoiceAreStoredWithRowsPaymentsAndCustomer()
        {
            SalesStore s;
            using (var api = Api.SignedIn())
            {
                s = SalesStore.Create(api);
                // Posts three sales at once. Receipt 1 has an item, customer C1 and two payments.
                // Receipt 2 has no item and no customer. Invoice 1 (number -1) has the same
                // customer number with another city.
                var r = api.Post("Sales/Post", new[]
                {
                    s.Sale(1, new[] { s.Row(50, 2, 20, stock: 8) }, s.Customer("C1"), new[] { SalesStore.Pay(1, 60), SalesStore.Pay(2, 40) }),
                    s.Sale(2, new[] { s.Row(30, 1, 10, withItem: false) }, null, new[] { SalesStore.Pay(2, 30) }),
                    s.Sale(-1, new[] { s.Row(100, 1, 70, stock: 3) }, s.Customer("C1", "Malmö"), new[] { SalesStore.Pay(1, 100) })
                });
                Assert.Equal(HttpStatusCode.OK, r.StatusCode);
                // The response text ends with the count of sales created.
                Assert.EndsWith("3 sales created.", TillData.Text(r));
            }
            Assert.Equal(3, s.Sql("SELECT COUNT(*) FROM forsaljning WHERE butiksid = @store"));
            int first = s.Sql("SELECT id FROM forsaljning WHERE butiksid = @store AND kvittonr = 1").Value;
            // Receipt 1's row gives 50 × 2 × 2 = 200, so the net and quantity are stored as
            // posted.
            Assert.Equal(200, s.Sql("SELECT CAST(SUM(nettobelopp * antal * 2) AS int) FROM forsaljningvarugrupper WHERE forsaljningid = @f", "@f", first));
            Assert.Equal(s.ItemId, s.Sql("SELECT fa.artiklarbutikid FROM forsaljningartiklar fa JOIN forsaljningvarugrupper fv ON fv.id = fa.forsaljningvarugruppid WHERE fv.forsaljningid = @f", "@f", first));
            // The payments of 60 and 40 add up to 100, spread over two rows.
            Assert.Equal(100, s.Sql("SELECT CAST(SUM(summa) AS int) FROM betalningstyp WHERE forsaljningid = @f", "@f", first));
            Assert.Equal(2, s.Sql("SELECT COUNT(*) FROM betalningstyp WHERE forsaljningid = @f", "@f", first));
            // The item's one stock row holds what the last sale left.
            Assert.Equal(3, s.Sql("SELECT CAST(lagersaldo AS int) FROM lagersaldoartiklarbutik WHERE artiklarkunderid = @i", "@i", s.ItemId));

            // One customer, on the receipt and the invoice, updated by the invoice, with a bonus
            // card holding net * qty of both.
            int customer = s.Sql("SELECT id FROM kundregister WHERE butiksid = @store AND kundnr = 'C1'").Value;
            Assert.Equal(2, s.Sql("SELECT COUNT(*) FROM forsaljning WHERE butiksid = @store AND kundid = @c", "@c", customer));
            // The invoice's city replaces Lund on the same customer row instead of making a second
            // one.
            Assert.Equal(customer, s.Sql("SELECT id FROM kundregister WHERE butiksid = @store AND Ort = 'Malmö'"));
            // Points: 50 × 2 from the receipt plus 100 × 1 from the invoice gives 200.
            Assert.Equal(200, s.Sql("SELECT CAST(poang AS int) FROM bonuskort WHERE kundid = @c", "@c", customer));
            // Receipt 2 was sent without a customer, so its kundid is null.
            Assert.Null(s.Sql("SELECT kundid FROM forsaljning WHERE butiksid = @store AND kvittonr = 2"));

            // The clerk is made once for the store and carries all three.
            Assert.Equal(1, s.Sql("SELECT COUNT(*) FROM anvandare WHERE butikregisterid = @store AND signatur = 'AB'"));
            Assert.Equal(3, s.Sql("SELECT COUNT(*) FROM forsaljning f JOIN anvandare a ON a.id = f.anvandareid WHERE f.butiksid = @store AND a.signatur = 'AB'"));
        }

        [Fact]
        public void LastReceiptAndLastInvoiceNumbersComeBack()
        {
            using (var api = Api.SignedIn())
            {
                var s = SalesStore.Create(api);
                // A store with no sales gives 0 for both numbers.
                Assert.Equal(0, Api.Read<int>(api.Get("LastReciept/?storeid=" + s.Store.Id)));
                Assert.Equal(0, Api.Read<int>(api.Get("LastInvoice/?storeid=" + s.Store.Id)));
                // Numbers 5 and 7 are receipts and -2 and -3 are invoices. The last receipt is the
                // highest positive number, 7, and the last invoice is the largest negative by
                // size, 3.
                api.Post("Sales/Post", new[] { 5, 7, -2, -3 }.Select(n => s.Sale(n, new[] { s.Row(10, 1, 5, false) })).ToArray());
                Assert.Equal(7, Api.Read<int>(api.Get("LastReciept/?storeid=" + s.Store.Id)));
                Assert.Equal(3, Api.Read<int>(api.Get("LastInvoice/?storeid=" + s.Store.Id)));
            }
        }

        [Fact]
        public void LastSalesListsTheReceiptsOfAPeriod()
        {
            using (var api = Api.SignedIn())
            {
                var s = SalesStore.Create(api);
                api.Post("Sales/Post", new[] { s.Sale(1, new[] { s.Row(10, 1, 5, false) }), s.Sale(2, new[] { s.Row(10, 1, 5, false) }, day: SalesStore.Day.AddDays(5)) });
                // The second sale is dated five days after Day, outside the window, so only
                // receipt 1 is listed.
                var list = Api.Read<JArray>(api.Get("LastSales/?storeid=" + s.Store.Id + "&startdate=2023-04-12&enddate=2023-04-13"));
                Assert.Equal(1, (int)list.Single()["ReceiptNumber"]);
                // A window with no sales answers with the JSON literal null rather than an empty
                // array.
                Assert.Equal("null", TillData.Text(api.Get("LastSales/?storeid=" + s.Store.Id + "&startdate=2020-01-01&enddate=2020-01-02")));
            }
        }

        [Fact]
        public void TheStatisticsTablesHoldTheSale()
        {
            SalesStore s;
            using (var api = Api.SignedIn())
            {
                s = SalesStore.Create(api);
                api.Post("Sales/Post", new[]
                {
                    s.Sale(1, new[] { s.Row(50, 2, 20) }),
                    s.Sale(2, new[] { s.Row(50, 1, 20), s.Row(-40, -1, -20, withItem: false) })
                });
            }
            // The return comes as the till sends it, quantity and buy price negative: its cost is taken away.
            Assert.Equal(40, s.Sql("SELECT CAST(inpris AS int) FROM statistikForsaljning WHERE butikregisterid = @store"));
            // Both receipts fall on the same day and are counted as kvitton 2. Worked totals:
            // inpris is 2 × 20 + 1 × 20 − 20 = 40. antal 3 is the sold units 2 + 1, with the
            // returned unit counted in aterkop. netto 60 is the row nets 50 + 50 − 40.
            Assert.Equal(2, s.Sql("SELECT kvitton FROM statistikForsaljning WHERE butikregisterid = @store AND kassadatum = '2023-04-12'"));
            Assert.Equal(3, s.Sql("SELECT CAST(antal AS int) FROM statistikForsaljning WHERE butikregisterid = @store"));
            Assert.Equal(1, s.Sql("SELECT CAST(aterkop AS int) FROM statistikForsaljning WHERE butikregisterid = @store"));
            Assert.Equal(60, s.Sql("SELECT CAST(netto AS int) FROM statistikForsaljning WHERE butikregisterid = @store"));
            Assert.Equal(s.Store.RegionId, s.Sql("SELECT regionid FROM statistikForsaljning WHERE butikregisterid = @store"));
            // At department level the same two receipts are counted, and statistikKvittoReferens
            // holds one reference for each of them.
            Assert.Equal(2, s.Sql("SELECT sv.kvitton FROM statistikForsaljningVarugrupper sv JOIN statistikForsaljning st ON st.id = sv.statistikForsaljningid WHERE st.butikregisterid = @store AND sv.varugrupperbutikid = @d", "@d", s.DepartmentId));
            Assert.Equal(2, s.Sql("SELECT COUNT(*) FROM statistikKvittoReferens k JOIN statistikForsaljningVarugrupper sv ON sv.id = k.statistikForsaljningVarugrupperid JOIN statistikForsaljning st ON st.id = sv.statistikForsaljningid WHERE st.butikregisterid = @store"));
            // The item statistics take only the two rows that carry the item, 50 + 50 = 100; the
            // return row has no item.
            Assert.Equal(100, s.Sql("SELECT CAST(netto AS int) FROM statistikForsaljningArtiklar WHERE butikregisterid = @store AND artiklarbutikid = @i", "@i", s.ItemId));
        }

        [Fact]
        public void ARefusedReceiptOrInvoiceIsRegisteredAsMissing()
        {
            SalesStore s;
            using (var api = Api.SignedIn())
            {
                s = SalesStore.Create(api);
                // Item code 999 and group 77 are unknown at head office: the rows cannot be stored.
                var r = api.Post("Sales/Post", new[] { s.Sale(4, new[] { s.Row(10, 1, 5, itemCode: 999) }) });
                // A refused sale still answers 200. The text says the sale was not created, and a
                // saknadekvitton row records number 4.
                Assert.Equal(HttpStatusCode.OK, r.StatusCode);
                Assert.Contains("not created", TillData.Text(r));
                Assert.Equal(1, s.Sql("SELECT COUNT(*) FROM saknadekvitton WHERE butiksid = @store AND kvittonr = 4"));

                // Invoice -6 with group 77 is stored in saknadefakturor under the positive number
                // 6, with a date and a non-empty comment.
                api.Post("Sales/Post", new[] { s.Sale(-6, new[] { s.Row(10, 1, 5, withItem: false, group: 77) }) });
                Assert.Equal(1, s.Sql("SELECT COUNT(*) FROM saknadefakturor WHERE butiksid = @store AND fakturanr = 6 AND fakturadatum IS NOT NULL AND kommentar <> ''"));
            }
            // Neither refused sale left a forsaljning row.
            Assert.Equal(0, s.Sql("SELECT COUNT(*) FROM forsaljning WHERE butiksid = @store"));
        }

        [Fact]
        public void MissingReceiptsAreRegisteredListedAndRemoved()
        {
            using (var api = Api.SignedIn())
            {
                var s = SalesStore.Create(api);
                string id = "storeid=" + s.Store.Id;
                // Receipts 1, 2 and 5 leave gaps at 3 and 4. With maxReciept 7 the endpoint lists
                // every number up to 7 that is not stored, highest first: 7, 6, 4, 3.
                api.Post("Sales/Post", new[] { 1, 2, 5 }.Select(n => s.Sale(n, new[] { s.Row(10, 1, 5, false) })).ToArray());
                Assert.Equal(new[] { 7, 6, 4, 3 }, Api.Read<int[]>(api.Get("MissingReciepts/?" + id + "&maxReciept=7")));
                // maxReciept 4 is below the highest stored receipt, 5, so the request is refused
                // with 400.
                Assert.Equal(HttpStatusCode.BadRequest, api.Get("MissingReciepts/?" + id + "&maxReciept=4").StatusCode);

                Assert.Equal(HttpStatusCode.OK, api.Post("MissingReciepts/SaveMissingReciept?" + id + "&recieptNo=3", null).StatusCode);
                // Registering 3 a second time still answers 200 but adds no row, as the count of 1
                // shows.
                Assert.Equal(HttpStatusCode.OK, api.Post("MissingReciepts/SaveMissingReciept?" + id + "&recieptNo=3", null).StatusCode);
                Assert.Equal(1, Api.Read<int>(api.Get("MissingReciepts/GetMissingRecieptsCount?" + id)));
                var listed = Api.Read<JArray>(api.Get("MissingReciepts/GetMissingReciepts?" + id));
                Assert.Equal(3, (int)listed.Single()["RecieptNumber"]);
                // Get lists the gaps below the highest stored receipt that are not yet registered;
                // of 3 and 4, only 4 is left.
                Assert.Equal(new[] { 4 }, Api.Read<int[]>(api.Get("MissingReciepts/Get?" + id)));
                // A registered number also drops out of the list up to maxReciept.
                Assert.Equal(new[] { 7, 6, 4 }, Api.Read<int[]>(api.Get("MissingReciepts/?" + id + "&maxReciept=7")));

                Assert.Equal(HttpStatusCode.OK, api.Post("MissingReciepts/RemoveMissingReciepts?" + id, new[] { 3 }).StatusCode);
                Assert.Equal(0, Api.Read<int>(api.Get("MissingReciepts/GetMissingRecieptsCount?" + id)));
            }
        }

        [Fact]
        public void MissingInvoicesAreRegisteredListedAndRemoved()
        {
            using (var api = Api.SignedIn())
            {
                var s = SalesStore.Create(api);
                string id = "storeid=" + s.Store.Id;
                // Invoices -1, -2 and -5 leave invoice numbers 3 and 4 missing. Their order is not
                // fixed, so they are sorted before comparing.
                api.Post("Sales/Post", new[] { -1, -2, -5 }.Select(n => s.Sale(n, new[] { s.Row(10, 1, 5, false) })).ToArray());
                Assert.Equal(new[] { 3, 4 }, Api.Read<int[]>(api.Get("MissingInvoices/GetByStoreId/?" + id)).OrderBy(x => x));

                var missing = new { StoreId = s.Store.Id, InvoiceNumber = 3, InvoiceDateTime = (DateTime?)null, Comment = "Faktura med nummer 3 var null." };
                Assert.Equal(HttpStatusCode.OK, api.Post("MissingInvoices/SaveMissingInvoice", missing).StatusCode);
                api.Post("MissingInvoices/SaveMissingInvoice", missing);
                // The repeat of 3 and an invoice number of 0 both add nothing, so the count stays
                // at 1.
                api.Post("MissingInvoices/SaveMissingInvoice", new { StoreId = s.Store.Id, InvoiceNumber = 0, Comment = "no number" });
                Assert.Equal(1, Api.Read<int>(api.Get("MissingInvoices/GetMissingInvoicesCount?" + id)));
                var listed = Api.Read<JArray>(api.Get("MissingInvoices/GetMissingInvoices?" + id));
                Assert.Equal(3, (int)listed.Single()["InvoiceNumber"]);
                Assert.Equal("Faktura med nummer 3 var null.", (string)listed.Single()["Comment"]);
                // Once 3 is registered, only 4 is left among the gaps.
                Assert.Equal(new[] { 4 }, Api.Read<int[]>(api.Get("MissingInvoices/GetByStoreId/?" + id)));

                // A remove request with no list is refused with 400.
                Assert.Equal(HttpStatusCode.BadRequest, api.Post("MissingInvoices/RemoveMissingInvoices?" + id, null).StatusCode);
                Assert.Equal(HttpStatusCode.OK, api.Post("MissingInvoices/RemoveMissingInvoices?" + id, new[] { 3 }).StatusCode);
                Assert.Equal(0, Api.Read<int>(api.Get("MissingInvoices/GetMissingInvoicesCount?" + id)));
            }
        }

        [Fact]
        public void OldReceiptsAreListedAndGetTheirCustomerAndPayments()
        {
            using (var api = Api.SignedIn())
            using (var anonymous = new Api())
            {
                var s = SalesStore.Create(api);
                // Makes sure a kundregister row with id -1 exists before receipts are pointed at
                // it further down.
                EnsureUnknownCustomer();
                api.Post("Sales/Post", new[]
                {
                    s.Sale(1, new[] { s.Row(50, 2, 20) }), s.Sale(2, new[] { s.Row(10, 1, 5, false) }), s.Sale(3, new[] { s.Row(10, 1, 5, false) }),
                    s.Sale(9, new[] { s.Row(10, 1, 5, false) }, s.Customer("C9"), new[] { SalesStore.Pay(1, 10) })
                });

                // The receipts without payments, with their rows.
                var r = anonymous.Get("OldReceipts/?customers=false&butiksId=" + s.Store.Id);
                // The anonymous client has never signed in and still gets 200 from OldReceipts.
                Assert.Equal(HttpStatusCode.OK, r.StatusCode);
                var unpaid = Api.Read<JArray>(r);
                // Receipt 9 has a payment and is left out; receipts 1, 2 and 3 have none.
                Assert.Equal(new[] { 1, 2, 3 }, unpaid.Select(o => (int)o["ReceiptNumber"]).OrderBy(n => n));
                var old = unpaid.Single(o => (int)o["ReceiptNumber"] == 1);
                // Clerk is sent as "AB " with a trailing space and comes back as "AB".
                Assert.Equal("AB", (string)old["Clerk"]);
                var row = old["SalesDepartments"].Single();
                Assert.Equal("Skor", (string)row["Name"]);
                Assert.Equal(SalesStore.Group, (int)row["GruppId"]);
                Assert.Equal("SKO-1", (string)row["SalesItem"]["ItemNumber"]);
                Assert.Equal("Sko svart", (string)row["SalesItem"]["Description"]);

                // The till sends the customers and payments of receipts that have the unknown customer.
                int known = s.Sql("SELECT id FROM kundregister WHERE butiksid = @store AND kundnr = 'C9'").Value;
                // Receipts 1 and 2 are set to kundid -1 in SQL, while receipt 3 keeps no customer
                // at all.
                s.Sql("UPDATE forsaljning SET kundid = -1 WHERE butiksid = @store AND kvittonr IN (1, 2); SELECT 0");
                // These sales carry no rows, only a customer and payments, for receipts already
                // stored under the same numbers.
                r = api.Post("SalesCustomerConversion", new[]
                {
                    s.Sale(1, null, s.Customer("C9"), new[] { SalesStore.Pay(2, 10) }),
                    s.Sale(2, null, s.Customer("NEW2"), new[] { SalesStore.Pay(1, 10) }),
                    s.Sale(3, null, s.Customer("C9"), new[] { SalesStore.Pay(1, 10) })
                });
                Assert.Equal(HttpStatusCode.OK, r.StatusCode);
                // Receipt 1 takes the existing C9 customer and the payment that was sent, method
                // 2.
                Assert.Equal(known, s.Sql("SELECT kundid FROM forsaljning WHERE butiksid = @store AND kvittonr = 1"));
                Assert.Equal(2, s.Sql("SELECT betalningsmetodid FROM betalningstyp b JOIN forsaljning f ON f.id = b.forsaljningid WHERE f.butiksid = @store AND f.kvittonr = 1"));
                // For receipt 2, the unknown customer number NEW2 makes exactly one new customer
                // row.
                Assert.Equal(1, s.Sql("SELECT COUNT(*) FROM kundregister WHERE butiksid = @store AND kundnr = 'NEW2'"));
                // Receipt 3 already had its customer (none, not -1): it is left alone.
                Assert.Equal(0, s.Sql("SELECT COUNT(*) FROM betalningstyp b JOIN forsaljning f ON f.id = b.forsaljningid WHERE f.butiksid = @store AND f.kvittonr = 3"));

                // Receipt 1, now on C9, and receipt 3, which never had -1, are not in the
                // customers=true list; only receipt 2 is.
                var stillUnknown = Api.Read<JArray>(anonymous.Get("OldReceipts/?customers=true&butiksId=" + s.Store.Id));
                Assert.Equal(2, (int)stillUnknown.Single()["ReceiptNumber"]);
            }
        }

        /// <summary>Receipts without a known customer carry kundid -1, the unknown-customer row (no action makes it).</summary>
        private static void EnsureUnknownCustomer()
        {
            // Looked up first so that later runs reuse the row instead of inserting id -1 again.
            if (Api.Scalar("SELECT id FROM kundregister WHERE id = -1") == null)
            {
                int store = TestStore.Create("Okänd kund").Id;
                // IDENTITY_INSERT is switched on only around this insert so the explicit id -1 can
                // be written, owned by a store made for it. The trailing SELECT 0 gives Scalar a
                // value.
                Api.Scalar("SET IDENTITY_INSERT kundregister ON; INSERT INTO kundregister (id, kundnr, butiksid) VALUES (-1, '-1', @s); SET IDENTITY_INSERT kundregister OFF; SELECT 0", "@s", store);
            }
        }

        // The branches SaveSales rests on.

        [Fact]
        public void SaveSalesRefusesAMissingList()
        {
            using (var api = Api.SignedIn())
            {
                // A null body reaches SaveSales as a null list and is refused with 400 and a fixed
                // message.
                var r = api.Post("Sales/Post", null);
                Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
                Assert.Equal("Sales list is null!", TillData.Text(r));
            }
        }

        [Fact]
        public void SaveSalesSkipsAReceiptAlreadyStored()
        {
            SalesStore s;
            using (var api = Api.SignedIn())
            {
                s = SalesStore.Create(api);
                api.Post("Sales/Post", new[] { s.Sale(1, new[] { s.Row(10, 1, 5, false) }) });
                // Same receipt number with a different amount: the answer is 200, but nothing new
                // is stored.
                var again = api.Post("Sales/Post", new[] { s.Sale(1, new[] { s.Row(99, 1, 5, false) }) });
                Assert.Equal(HttpStatusCode.OK, again.StatusCode);
                // The exists message and the not-created message come back joined with no space
                // between them.
                Assert.Equal("Kvitto med kvittonr 1 och butiksid " + s.Store.Id + " finns redan.Receiptnumber 1 not created.", TillData.Text(again));
            }
            Assert.Equal(1, s.Sql("SELECT COUNT(*) FROM forsaljning WHERE butiksid = @store"));
        }

        [Fact]
        public void SaveSalesMakesTheGiftCardDepartmentOnce()
        {
            SalesStore s;
            using (var api = Api.SignedIn())
            {
                s = SalesStore.Create(api);
                // Rows in group -1 need a department the store never posted. The first sale makes
                // it, named Presentkort, and the second sale reuses it.
                api.Post("Sales/Post", new[] { s.Sale(1, new[] { s.Row(100, 1, 0, withItem: false, group: -1) }) });
                api.Post("Sales/Post", new[] { s.Sale(2, new[] { s.Row(100, 1, 0, withItem: false, group: -1) }) });
            }
            int giftCard = s.Sql("SELECT id FROM varugrupperbutik WHERE kundid = @store AND gruppid = -1").Value;
            Assert.Equal(1, s.Sql("SELECT COUNT(*) FROM varugrupperbutik WHERE kundid = @store AND gruppid = -1"));
            Assert.Equal(1, s.Sql("SELECT COUNT(*) FROM benamningvarugrupperbutik WHERE varugrupperkundid = @g AND benamning = 'Presentkort'", "@g", giftCard));
            // The second sale is stored as well, so reusing the department does not hold it back.
            Assert.Equal(1, s.Sql("SELECT COUNT(*) FROM forsaljning WHERE butiksid = @store AND kvittonr = 2"));
        }

        [Fact]
        public void SaveSalesSkipsTheSaleOfACustomerWithoutBonusCard()
        {
            SalesStore s;
            using (var api = Api.SignedIn())
            {
                s = SalesStore.Create(api);
                // A customer without a bonus card, which no action makes.
                s.Sql("INSERT INTO kundregister (kundnr, butiksid) VALUES ('NB1', @store); SELECT 0");
                // NB1 was inserted through SQL, so it has no bonuskort row. Receipt 1 names NB1;
                // receipt 2 has no customer.
                api.Post("Sales/Post", new[] { s.Sale(1, new[] { s.Row(10, 1, 5, false) }, s.Customer("NB1")), s.Sale(2, new[] { s.Row(10, 1, 5, false) }) });
            }
            // The next sale in the batch is saved alone.
            Assert.Equal(0, s.Sql("SELECT COUNT(*) FROM forsaljning WHERE butiksid = @store AND kvittonr = 1"));
            Assert.Equal(1, s.Sql("SELECT COUNT(*) FROM forsaljning WHERE butiksid = @store AND kvittonr = 2"));
            // The skipped sale is logged in errorlog under the store's id.
            Assert.Equal(1, s.Sql("SELECT COUNT(*) FROM errorlog WHERE storeid = @store AND message LIKE '%customer bonuscard does not exist%'"));
        }

        [Fact]
        public void SaveSalesLogsASaleWithoutStore()
        {
            // The count is taken before and after the post, because earlier runs leave matching
            // rows with storeid 0.
            const string logged = "SELECT COUNT(*) FROM errorlog WHERE storeid = 0 AND message LIKE '%Sale is null or StoreId = 0%'";
            int before = Api.Scalar(logged).Value;
            // There is no store here: Sale is given storeId 0, so the null Store is never read.
            var s = new SalesStore();
            using (var api = Api.SignedIn())
                Assert.Equal("Receiptnumber 0 not created.", TillData.Text(api.Post("Sales/Post", new[] { s.Sale(88, new[] { s.Row(10, 1, 5, false) }, storeId: 0) })));
            // The refused sale is reported as receipt number 0 rather than 88, and exactly one
            // more errorlog row with storeid 0 appears.
            Assert.Equal(before + 1, Api.Scalar(logged));
        }
    }
}
