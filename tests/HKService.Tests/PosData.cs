using System;

namespace HKService.Tests
{
    /// <summary>Rows of the till's POS database, made the way the POS program keeps them.</summary>
    public static class PosData
    {
        /// <summary>
        /// Moms holds the VAT percent as text; the ZendeTra test reads a '12' here as a rate of
        /// 1.12.
        /// </summary>
        public static void Department(int groupId, string name, string vat = "25")
        {
            Pos.Till("INSERT INTO vargrupp (GruppID, Text, Konto, FKonto, IKonto, SPCSKonto, Moms, VMB, forsaljning, Arkiverad) VALUES (@g, @t, '3010', '3011', '3012', '3013', @m, 'N', 1, 'N')",
                "@g", groupId, "@t", name, "@m", vat);
        }

        /// <summary>
        /// The currency is stored by its name, as text, not by a code.
        /// </summary>
        public static void Supplier(int lopNr, string number, string name, string currency = "Svenska Kr")
        {
            Pos.Till("INSERT INTO levreg (LopNr, Nr, Namn, Adress, Adress1, Adress2, Telefon, Fax, EPost, PostNr, Ort, Kontakt, Notering, OrgNr, Valuta, AnvandBestPunkt, BestPunktSumma) " +
                     "VALUES (@l, @nr, @n, 'C123', 'Industrivägen 2', '', '046-12345', '', 'order@lev.se', '22200', 'Lund', 'Kim', '', '556000-1111', @v, 'J', 500)",
                "@l", lopNr, "@nr", number, "@n", name, "@v", currency);
        }

        /// <summary>
        /// VaruKod is stored as text, and the barcode is "735" followed by it: varukod 8123 gives
        /// the barcode 7358123.
        /// </summary>
        public static void Item(int varukod, string itemNumber, string description, int groupId, int supplier, decimal buy, decimal sell, decimal stock = 5, string unit = "St")
        {
            Pos.Till("INSERT INTO konfektyr (VaruKod, ArtikelNr, Streckkod, KatalogNr, VaruBeskrivning, Frifalt1, Frifalt2, Frifalt3, Frifalt4, Frifalt5, Frifalt6, Frifalt7, Frifalt8, Frifalt9, Frifalt10, Frifalt11, " +
                     "Inpris, Pris, Lev, Lagersaldo, Enhet, LevID, Varugrupp, MomsKod, TransSReg) " +
                     "VALUES (@v, @a, @s, 'K-1', @d, 'Röd', 'M', '', '', '', '', '', '', '', '', '', @i, @p, '', @l, @e, @lev, @g, 0, 'N')",
                "@v", varukod.ToString(), "@a", itemNumber, "@s", "735" + varukod, "@d", description, "@i", buy, "@p", sell, "@l", stock, "@e", unit, "@lev", supplier, "@g", groupId);
        }

        public static void StockHistory(int lopNr, int varukod, int amount, decimal buy, DateTime date)
        {
            // Datum keeps only the day, as yyyy-MM-dd, so any time of day in the date is dropped.
            Pos.Till("INSERT INTO LagerHistorik (LopNr, VaruKod, Antal, InPris, Sign, Extra1, Extra2, Extra3, Datum) VALUES (@l, @v, @a, @i, 'AB', 'Inleverans', '', '', @d)",
                "@l", lopNr, "@v", varukod.ToString(), "@a", amount, "@i", buy, "@d", date.ToString("yyyy-MM-dd"));
        }

        public static void Customer(int lopNr, string number, string firstName, string lastName)
        {
            Pos.Till("INSERT INTO kundregister (LopNr, KundNr, Fornamn, Efternamn, Foretag, OrgNr, Adress, PostNr, Ort, Telefon, Mobil, Fax, Referens, EpostAdr, Notering, KreditOK, Nyhetsbrev, LevAdress, LevPostnr, LevOrt, SamFakt, Saldo, VisaPrisFL, VisaRabFL) " +
                     "VALUES (@l, @k, @f, @e, '', '', 'Gatan 3', '22300', 'Lund', '046-1', '070-1', '', '', 'kund@test.se', '', 'J', 'N', '', '', '', 'N', 0, 'J', 'J')",
                "@l", lopNr, "@k", number, "@f", firstName, "@e", lastName);
        }

        /// <summary>One sold row of a receipt (varuforsalj), dated a day ago so it is settled.</summary>
        public static void ReceiptRow(int lopNr, int receipt, string varukod, int groupId, decimal net, decimal vat, decimal qty, DateTime? when = null)
        {
            var t = when ?? DateTime.Now.AddDays(-1);
            // SaldDatum and Datum get the same day, and Klockslag keeps only hours and minutes.
            Pos.Till("INSERT INTO varuforsalj (LopNr, ForsNr, SaldDatum, Datum, Klockslag, Sign, TerminalId, Varukod, NettoBelopp, MomsBelopp, Qty, Varugrupp) " +
                     "VALUES (@l, @f, @d, @d, @k, 'AB', '1', @v, @n, @m, @q, @g)",
                "@l", lopNr, "@f", receipt, "@d", t.ToString("yyyy-MM-dd"), "@k", t.ToString("HH:mm"), "@v", varukod, "@n", net, "@m", vat, "@q", qty, "@g", groupId);
        }

        /// <summary>A printed, invoiced invoice (status OB) with one row.</summary>
        public static void Invoice(int lopNr, int number, string varukod, int groupId, decimal net, decimal vat, decimal qty, int? customer = null)
        {
            var t = DateTime.Now.AddDays(-1);
            // The customer is passed with an explicit Int type because it may be null.
            Pos.Till("INSERT INTO Faktura (LopNr, Nr, Datum, FDatum, Sign, TerminalID, LopNrKund, Utskriven, Fakturerad, Status) VALUES (@l, @n, @d, @d, 'AB', '1', @k, 'J', 'J', 'OB')",
                "@l", lopNr, "@n", number, "@d", t.ToString("yyyy-MM-dd"), "@k", Pos.Typed(System.Data.SqlDbType.Int, customer));
            // The row belongs to the invoice through LopNrFaktura, which is the invoice's LopNr.
            Pos.Till("INSERT INTO FakturaRader (LopNrFaktura, Klockslag, VaruKod, Artikelnr, Rabatt, Varugrupp, Netto, Moms, Antal) VALUES (@l, @k, @v, '', '', @g, @n, @m, @q)",
                "@l", lopNr, "@k", t.ToString("HH:mm"), "@v", varukod, "@g", groupId, "@n", net, "@m", vat, "@q", qty);
        }

        public static void User(int id, string userName, string fullName, string signature, bool bookable = false)
        {
            // The staff card and e-mail are built from the id and user name, so each user gets its
            // own values.
            Pos.Till("INSERT INTO Anvandare (ID, AnvNamn, FullNamn, Losenord, PersonalKort, Signatur, EPost) VALUES (@i, @u, @f, 'hemligt', @k, @s, @e)",
                "@i", id, "@u", userName, "@f", fullName, "@k", "KORT" + id, "@s", signature, "@e", userName + "@butik.se");
            // Only a user with a BokKalAnv row is offered in the booking calendar.
            if (bookable)
                Pos.Till("INSERT INTO BokKalAnv (AnvID, BokFlik) VALUES (@i, 1)", "@i", id);
        }
    }
}
