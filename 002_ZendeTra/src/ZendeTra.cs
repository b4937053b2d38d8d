/*
 * Reads sales invoices, HTML pages and customers from a SQL Server database and maps them into
 * model objects for a store. The constructor builds the connection string, sets Swedish culture on
 * the calling thread, and reads company settings and column probes into readonly fields once.
 * GetInvoiceSales finds qualifying invoice numbers above a threshold and loads each through
 * GetInvoiceSale. GetInvoiceSale turns every invoice row into a SalesDepartment, then attaches
 * payments and the customer. Failures are written to the shared ErrorLogger; most are rethrown,
 * but a failing invoice inside GetInvoiceSales is logged and left out of the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Threading;
using BRILEVIO.Models;

namespace ZendeTra
{
    public sealed partial class ZendeTra : IZendeTra
    {
        #region Variables

        /// <summary>
        /// Built once by the constructor; CreateConnection is called for each query, so every
        /// method works on its own connection rather than a shared one.
        /// </summary>
        private readonly string _connectionString;
        /// <summary>
        /// Writes to a text file under the common application data folder; catch blocks log here
        /// before rethrowing, so one failure can appear several times as it passes up through
        /// nested catches.
        /// </summary>
        private readonly ErrorLogger errorLogger;
        /// <summary>
        /// Company currency from CountryToCurrency; GetInvoiceSale compares it, trimmed and
        /// lower-cased, with a supplier's currency to decide whether a buy price needs converting.
        /// </summary>
        private readonly string _currency;
        /// <summary>
        /// sv-SE formats short dates as year-month-day and times as hours:minutes, and uses a comma
        /// as decimal separator, so "12,5" parses as 12.5 when the supplier discount is read.
        /// </summary>
        private readonly CultureInfo _swedishCultureInfo = CultureInfo.GetCultureInfo("sv-SE");
        /// <summary>
        /// Each of these three flags is true only when the matching column probe in the constructor
        /// returns a row.
        /// </summary>
        private readonly bool _hasMargin;
        private readonly bool _hasStandardMargin;
        /// <summary>
        /// Passed to the customer helper in GetCustomers, telling it whether KundKategori has a
        /// FaktInkM column.
        /// </summary>
        private readonly bool _hasFaktInkM;
        private readonly string _country;
        /// <summary>
        /// True only when foretag.PKortMaxFri equals 99; a NULL value counts as 0 and leaves it
        /// false.
        /// </summary>
        private readonly bool _norgeOwnDate;

        #endregion

        #region Constructor

        /// <summary>
        /// The culture is set before the connection is used, and all readonly fields except
        /// _currency's dependency on _country are filled from one batched query.
        /// </summary>
        public ZendeTra(string ip, string catalog, string password)
        {
            // Only the constructing thread gets this culture; GetInvoiceSales formats its date and
            // time parameters with the culture of whichever thread calls it, so calls from another
            // thread can send different text.
            Thread.CurrentThread.CurrentCulture = _swedishCultureInfo;
            Thread.CurrentThread.CurrentUICulture = _swedishCultureInfo;
            // ip, catalog and password are inserted as given; the login name is fixed in the
            // string.
            _connectionString = "Data Source="+ip+";Initial Catalog="+catalog+";Persist Security Info=True;User ID=sa;Password="+password;
            errorLogger = new ErrorLogger(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\PCKassaHKService\API Errors.txt");

            // The batch below yields five result sets that are read in the same order with
            // NextResult, so adding or reordering statements means changing the reading code to
            // match.
            using (SqlConnection c = CreateConnection())
            {
                // The first statement reads the VAT country, the next three return a row only if
                // the named column exists on that table, and the last reads PKortMaxFri.
                using (SqlCommand co = new SqlCommand(@"select momsland
                                           from foretag;

                                           select * from sys.columns
                                           where Name = N'Marginal'
                                                and Object_ID = Object_ID(N'vargrupp');

                                           select * from sys.columns
                                           where Name = N'StdMarg'
                                                and Object_ID = Object_ID(N'foretag');

                                           select * from sys.columns
                                           where Name = N'FaktInkM'
                                                and Object_ID = Object_ID(N'KundKategori');

                                            SELECT PKortMaxFri FROM foretag;", c))
                {
                    using (SqlDataReader dr = co.ExecuteReader())
                    {
                        // If foretag has several rows the last one wins; with no rows _country and
                        // _currency stay at their default null.
                        if (dr.HasRows)
                            while (dr.Read())
                            {
                                // DBNull becomes an empty string and the value is trimmed before
                                // being mapped to a currency.
                                _country = dr["momsland"] == DBNull.Value ? "" : Convert.ToString(dr["momsland"]).Trim();
                                _currency = CountryToCurrency(_country);
                            }

                        // A probe that returns one or more rows sets its flag to true; an empty
                        // result set leaves it false.
                        if (dr.NextResult())
                            while (dr.Read())
                            {
                                _hasMargin = true;
                            }

                        if (dr.NextResult())
                            while (dr.Read())
                            {
                                _hasStandardMargin = true;
                            }

                        if (dr.NextResult())
                            while (dr.Read())
                            {
                                _hasFaktInkM = true;
                            }

                        if (dr.NextResult())
                            while (dr.Read())
                            {
                                // Evaluated per row, so with several foretag rows the last row
                                // decides the flag.
                                _norgeOwnDate = (dr["PKortMaxFri"] == DBNull.Value ? 0 : Convert.ToInt32(dr["PKortMaxFri"])) == 99;
                            }
                    }
                }
            }
        }

        #endregion

        #region Html

        /// <summary>
        /// Reads every row of htmlsida into HtmlPage objects; an empty table yields an empty list,
        /// while a NULL id makes Convert.ToInt32 throw.
        /// </summary>
        List<HtmlPage> IZendeTra.GetHtmlPages()
        {
            List<HtmlPage> pages = new List<HtmlPage>();

            try
            {
                using (SqlConnection c = CreateConnection())
                {
                    using (SqlCommand cmd = new SqlCommand(@"select * from htmlsida hs", c))
                    {
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            // A NULL html column becomes an empty string rather than null.
                            if (dr.HasRows)
                                while (dr.Read())
                                {
                                    HtmlPage p = new HtmlPage();
                                    p.id = Convert.ToInt32(dr["id"]);
                                    p.html = dr["html"] == DBNull.Value ? "" : Convert.ToString(dr["html"]);
                                    pages.Add(p);
                                }
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is logged here; other exceptions, such as a failed conversion,
                // propagate without a log entry.
                errorLogger.LogError(ex);
                throw;
            }

            return pages;
        }

        #endregion

        #region Sales

        /// <summary>
        /// Returns all invoices with a number greater than invoiceNumber
        /// </summary>
        List<Sales> IZendeTra.GetInvoiceSales(int invoiceNumber, Store store)
        {
            // Declared outside the using so the finally block can close the reader and dispose the
            // command whether the query succeeds or throws.
            SqlCommand cmd = null;
            SqlDataReader dr = null;
            List<Sales> salesReceipts = new List<Sales>();
            // Invoice numbers are collected first and loaded afterwards, each through
            // GetInvoiceSale on a separate connection.
            List<int> iNrs = new List<int>();

            try
            {
                // The cutoff is one minute before now: at 14:30 an invoice row stamped 14:29 today
                // passes, one stamped 14:30 does not.
                DateTime time = DateTime.Now;
                // Ange 1 minut i marginal för säkerhetsskull för att se till att alla inläggningar ska stämma.
                time = time.AddMinutes(-1);
                using (SqlConnection c = CreateConnection())
                {
                    // DISTINCT is needed because the join returns one row per invoice row; an
                    // invoice with no FakturaRader rows never appears. An invoice dated before the
                    // cutoff day passes regardless of time, and one dated on it passes if any of
                    // its rows has Klockslag at or before the cutoff time.
                    cmd = new SqlCommand(@"SELECT DISTINCT f.Nr  
                            FROM Faktura f
                            INNER JOIN FakturaRader fr ON f.LopNr = fr.LopNrFaktura
                            WHERE f.Nr > @invoiceNumber 
                                    AND f.Utskriven = 'J' 
                                    AND f.Fakturerad = 'J' 
                                    AND f.Status IN ('OB', 'KF')
                                    AND (f.Datum < @invoiceDate OR (f.Datum <= @invoiceDate 
                                                                    AND fr.Klockslag <= @klockslag)) 
                                    AND f.Nr IS NOT NULL
                            ORDER BY f.Nr", c);
                    SqlParameter pNumber = new SqlParameter("invoiceNumber", SqlDbType.Int) { Value = invoiceNumber };
                    cmd.Parameters.Add(pNumber);

                    // Date and time are sent as text in the thread culture's short formats, so the
                    // comparisons in SQL rely on Datum and Klockslag holding text in the same
                    // layout, for example hours and minutes like "14:29".
                    SqlParameter pDate = new SqlParameter("invoiceDate", SqlDbType.NVarChar) { Value = time.ToShortDateString() };
                    cmd.Parameters.Add(pDate);

                    SqlParameter pTime = new SqlParameter("klockslag", SqlDbType.NVarChar) { Value = time.ToShortTimeString() };
                    cmd.Parameters.Add(pTime);

                    // The reader is drained into iNrs before any invoice is loaded.
                    dr = cmd.ExecuteReader();
                    if (dr.HasRows)
                        while (dr.Read())
                        {
                            iNrs.Add(Convert.ToInt32(dr["Nr"]));

                        }
                }

                if (iNrs.Count > 0)
                {
                    // Invoices are loaded in ascending Nr order, as returned by the query; a null
                    // result, meaning no rows matched, is skipped.
                    foreach (var iNr in iNrs)
                    {
                        try
                        {
                            Sales sales = ((IZendeTra)this).GetInvoiceSale(iNr, store);
                            if (sales != null)
                            {
                                salesReceipts.Add(sales);
                            }
                        }
                        catch (Exception ex)
                        {
                            // The message starts with the threshold passed to this method, then
                            // adds the exception message, the innermost inner exception message
                            // and the stack trace; the loop then continues with the next invoice.
                            String sb = "***InvoiceNumber param***: " + invoiceNumber;
                            var innerEx = ex.InnerException;

                            // Exception
                            sb += " ***Exception***: " + ex.Message;

                            if (innerEx != null)
                            {
                                // Walks down to the deepest inner exception so its message,
                                // usually the root cause, is the one recorded.
                                while (innerEx.InnerException != null)
                                {
                                    innerEx = innerEx.InnerException;
                                }

                                // InnerException
                                if (innerEx != null)
                                {
                                    sb += String.Format(" ***InnerExeption***: {0} ", innerEx.Message);

                                }
                            }

                            // StackTrace
                            sb += " ***StackTrace***: " + ex.StackTrace;

                            errorLogger.LogError(sb);
                        }
                    }
                }

                // Invoices that threw inside the loop are missing from this list; only failures of
                // the number query reach the outer catch.
                return salesReceipts;
            }
            catch (Exception ex)
            {
                // Reached when the number query itself fails; the error is logged and rethrown
                // with its original stack.
                errorLogger.LogError(ex);
                throw;
            }
            finally
            {
                if (dr != null)
                    dr.Close();

                if (cmd != null)
                    cmd.Dispose();
            }
        }

        /// <summary>
        /// Reads all rows of one printed, invoiced invoice with status OB or KF and returns null
        /// when none match. The first row fills the sale header; each row is then classified by
        /// VaruKod and Artikelnr into an article row, a group row or a text row, or is skipped.
        /// Per-unit net plus VAT of every kept row is summed into tempSum, which is handed to the
        /// payment lookup. Row-level failures are logged with the invoice number and a label for
        /// the row kind, then rethrown, so the outer catch logs them again.
        /// </summary>
        Sales IZendeTra.GetInvoiceSale(int invoiceNumber, Store store)
        {
            Sales sale;
            // Points to the same connection the using block owns, so the finally block can dispose
            // it as well.
            SqlConnection con = null;
            SqlCommand cmd = null;
            SqlDataReader dr = null;

            try
            {
                using (SqlConnection c = CreateConnection())
                {
                    con = c;
                    // Ensures the header fields are taken from the first row only; later rows skip
                    // that block.
                    bool setVariables = true;
                    decimal tempSum = 0;
                    int? customerId = null;
                    
                    // LEFT joins keep rows whose product, group or supplier is missing, with NULL
                    // in those columns, which is why most reads below check for DBNull.
                    String sql = String.Format(
                            @"SELECT Faktura.FDatum, Faktura.Datum, FakturaRader.Klockslag, Faktura.Sign, Faktura.Nr, Faktura.TerminalID,
	                                                    Faktura.LopNrKund, 
	                                                    konfektyr.Streckkod, konfektyr.Inpris, konfektyr.Katalognr , konfektyr.VaruBeskrivning, 
	                                                    konfektyr.Frifalt1, konfektyr.Frifalt2, konfektyr.Frifalt3, konfektyr.Frifalt4, konfektyr.Lev, 
                                                        FakturaRader.VaruKod, FakturaRader.Artikelnr, 
                                                        konfektyr.Pris, konfektyr.Lagersaldo, konfektyr.Enhet, 
	                                                    vargrupp.FKonto, FakturaRader.Rabatt, FakturaRader.Varugrupp, vargrupp.iKonto, vargrupp.Text, 
	                                                    vargrupp.Konto, vargrupp.SPCSKonto, vargrupp.Moms AS MomsTyp, vargrupp.VMB, 
	                                                    FakturaRader.Netto, FakturaRader.Moms, FakturaRader.Antal,
                                                        levreg.Valuta
                                                    FROM Faktura
                                                    INNER JOIN FakturaRader ON Faktura.LopNr = FakturaRader.LopNrFaktura
                                                    LEFT OUTER JOIN vargrupp on FakturaRader.Varugrupp = vargrupp.GruppID
                                                    LEFT OUTER JOIN konfektyr ON FakturaRader.VaruKod = konfektyr.VaruKod
                                                    LEFT OUTER JOIN KonfektyrExtra ON FakturaRader.VaruKod = KonfektyrExtra.VaruKod
                                                    left outer join levreg on konfektyr.LevID = levreg.LopNr
                                                    WHERE Faktura.Nr = @invoiceNumber 
                                                        AND Faktura.Status IN ('OB', 'KF')
                                                        AND Faktura.Utskriven = 'J' 
                                                        AND Faktura.Fakturerad = 'J' 
                                                    ORDER BY Faktura.Nr");

                    cmd = new SqlCommand(sql, c);
                    SqlParameter pInvoiceNr = new SqlParameter("invoiceNumber", SqlDbType.Int) { Value = invoiceNumber };
                    cmd.Parameters.Add(pInvoiceNr);

                    dr = cmd.ExecuteReader();
                    if (dr.HasRows)
                    {
                        // A Sales object is created only when the invoice has at least one row;
                        // otherwise the method returns null.
                        sale = new Sales();
                        sale.SalesDepartments = new List<SalesDepartment>();

                        while (dr.Read())
                        {
                            bool invoiceOrCredit;
                            // A negative Netto marks the row as a credit; its quantity and buy
                            // price are negated below, so Antal 2 with Netto -300 gives SalesQty
                            // -2.
                            if (Convert.ToDecimal(dr["Netto"]) < 0)
                                invoiceOrCredit = true;
                            else
                                invoiceOrCredit = false;

                            try
                            {
                                if (setVariables)
                                {
                                    // Datum must hold year, month and day separated by '-' and
                                    // Klockslag hours and minutes separated by ':'; "14:05" gives
                                    // hour 14 and minute 5, with seconds set to 0. Any other
                                    // layout makes the conversion or DateTime constructor throw.
                                    String[] dateTemp = Convert.ToString(dr["Datum"]).Split('-');
                                    String[] fDateTemp = Convert.ToString(dr["Datum"]).Split('-');
                                    String[] dtTemp = Convert.ToString(dr["Klockslag"]).Split(':');

                                    sale.Clerk = dr["Sign"] == DBNull.Value ? "" : Convert.ToString(dr["Sign"]);
                                    sale.Id = -1;
                                    // The receipt number is the invoice number negated, so invoice
                                    // 1234 becomes -1234; Id is -1.
                                    sale.ReceiptNumber = Convert.ToInt32(dr["Nr"]) * (-1);
                                    sale.SalesDate = new DateTime(Convert.ToInt32(dateTemp[0]), Convert.ToInt32(dateTemp[1]), Convert.ToInt32(dateTemp[2]),
                                        Convert.ToInt32(dtTemp[0]), Convert.ToInt32(dtTemp[1]), 0);
                                    sale.CashRegisterDate = new DateTime(Convert.ToInt32(fDateTemp[0]), Convert.ToInt32(fDateTemp[1]), Convert.ToInt32(fDateTemp[2]), Convert.ToInt32(dtTemp[0]), Convert.ToInt32(dtTemp[1]), 0);
                                    sale.StoreId = store.Id;
                                    sale.TerminalId = Convert.ToString(dr["TerminalId"]);
                                    // A NULL LopNrKund leaves customerId null, and then no
                                    // customer is looked up at the end.
                                    customerId = dr["LopNrKund"] != DBNull.Value ? (int?)Convert.ToInt32(dr["LopNrKund"]) : null;
                                }
                                setVariables = false;
                            }
                            catch (Exception e)
                            {
                                errorLogger.LogError(new Exception("InvoiceNumber: " + invoiceNumber + " | FirstSalesRow", e));
                                throw;
                            }

                            int x;
                            // A VaruKod that parses as an integer marks an article row that gets a
                            // SalesItem and a buy price.
                            if (Int32.TryParse(Convert.ToString(dr["Varukod"]), out x))
                            {
                                #region Artikel

                                SalesItem item = new SalesItem();
                                SalesDepartment salesDepartment = new SalesDepartment();

                                // A NULL Inpris becomes 0, and conversion and supplier discount
                                // then leave it at 0.
                                decimal inPris = dr["InPris"] == DBNull.Value ? 0 : Convert.ToDecimal(dr["Inpris"]);

                                String currencyQuery = dr["Valuta"] == DBNull.Value ? "" : Convert.ToString(dr["Valuta"]);
                                // Conversion happens only when the supplier has a currency and it
                                // differs, ignoring case and surrounding spaces, from the company
                                // currency.
                                if (currencyQuery != "" && currencyQuery.Trim().ToLower() != _currency.Trim().ToLower())
                                {
                                    // A second connection is opened because the main reader is
                                    // still open on c, and a SqlConnection holds only one open
                                    // reader unless MARS is enabled.
                                    using (SqlConnection conn = CreateConnection())
                                    {
                                        // The first statement finds rates whose period covers the
                                        // current date; the second returns the rate of the period
                                        // with the latest DatumTom and is used only when the first
                                        // finds nothing.
                                        using (SqlCommand cmdtemp = new SqlCommand(
                                            @"select KURS
                                                                    from Valuta
                                                                    where DatumFrom <= @date
                                                                    and DatumTom >= @date
                                                                    and Valuta = @currency;

                                                                    select top 1 KURS
                                                                    from Valuta
                                                                    where Valuta = @currency
                                                                    order by DatumTom desc", conn))
                                        {
                                            cmdtemp.Parameters.Add(new SqlParameter("date", SqlDbType.Char) { Value = DateTime.Now });
                                            cmdtemp.Parameters.Add(new SqlParameter("currency", SqlDbType.Char) { Value = currencyQuery });
                                            using (var drtemp = cmdtemp.ExecuteReader())
                                            {
                                                if (drtemp.HasRows)
                                                    while (drtemp.Read())
                                                    {
                                                        // Divides the buy price by the rate of each returned
                                                        // row; a NULL or zero rate counts as 1, so 100 with
                                                        // KURS 10 becomes 10 and a zero rate leaves it
                                                        // unchanged.
                                                        inPris /= drtemp["KURS"] == DBNull.Value ? 1 : Convert.ToDecimal(drtemp["KURS"]) == 0 ? 1 : Convert.ToDecimal(drtemp["KURS"]);
                                                    }

                                                else
                                                    // Om första query inte hittar valutan i valutalistan, kolla upp den med denna query istället
                                                    if (drtemp.NextResult() && drtemp.HasRows)
                                                        while (drtemp.Read())
                                                        {
                                                            // Runs only when no period matched today; if the
                                                            // currency has no rows at all, the buy price stays
                                                            // unconverted.
                                                            inPris /= drtemp["KURS"] == DBNull.Value ? 1 : Convert.ToDecimal(drtemp["KURS"]) == 0 ? 1 : Convert.ToDecimal(drtemp["KURS"]);
                                                        }
                                            }
                                        }
                                    }
                                }

                                // Leverantörsrabatt
                                String levRabatt = dr["Lev"] == DBNull.Value ? "" : Convert.ToString(dr["Lev"]);
                                decimal levP;
                                // Lev is read as a percentage in Swedish format: "12,5" turns a
                                // buy price of 100 into 100 × (1 − 0.125) = 87.5. Empty or
                                // non-numeric text leaves the price unchanged.
                                if (decimal.TryParse(levRabatt, NumberStyles.Any, _swedishCultureInfo, out levP))
                                {
                                    inPris *= 1 - (levP / 100);
                                }

                                try
                                {
                                    // NULL text fields become empty strings and NULL numbers
                                    // become 0; Supplier is left null, and the unit text is passed
                                    // through CheckUnit.
                                    item.Barcode = dr["Streckkod"] == DBNull.Value ? "" : Convert.ToString(dr["Streckkod"]);
                                    item.BuyPrice = inPris;
                                    item.CatalogNumber = dr["Katalognr"] == DBNull.Value ? "" : Convert.ToString(dr["Katalognr"]);
                                    item.Description = dr["VaruBeskrivning"] == DBNull.Value ? "" : Convert.ToString(dr["VaruBeskrivning"]);
                                    item.Extra1 = dr["Frifalt1"] == DBNull.Value ? "" : Convert.ToString(dr["Frifalt1"]);
                                    item.Extra2 = dr["Frifalt2"] == DBNull.Value ? "" : Convert.ToString(dr["Frifalt2"]);
                                    item.Extra3 = dr["Frifalt3"] == DBNull.Value ? "" : Convert.ToString(dr["Frifalt3"]);
                                    item.Extra4 = dr["Frifalt4"] == DBNull.Value ? "" : Convert.ToString(dr["Frifalt4"]);
                                    item.Id = -1;
                                    item.ItemId = Convert.ToInt32(dr["Varukod"]);
                                    item.ItemNumber = dr["Artikelnr"] == DBNull.Value ? "" : Convert.ToString(dr["Artikelnr"]);
                                    item.SellPrice = dr["Pris"] == DBNull.Value ? 0 : Convert.ToDecimal(dr["Pris"]);
                                    item.StorageAmount = dr["Lagersaldo"] == DBNull.Value ? 0 : Convert.ToDecimal(dr["Lagersaldo"]);
                                    item.Supplier = null;
                                    item.Unit = CheckUnit(dr["Enhet"] == DBNull.Value ? "" : Convert.ToString(dr["Enhet"]));
                                }
                                catch (Exception e)
                                {
                                    errorLogger.LogError(new Exception("InvoiceNumber: " + invoiceNumber + " | Här är det en artikel (SalesItem)", e));
                                    throw;
                                }

                                try
                                {
                                    decimal discount = 0;
                                    if (dr["Rabatt"] != DBNull.Value)
                                    {
                                        // A NULL Rabatt means no discount; otherwise
                                        // CalculateDiscount gets the Rabatt text and the row's
                                        // Netto.
                                        discount = CalculateDiscount(Convert.ToString(dr["Rabatt"]), Convert.ToDecimal(dr["Netto"]));

                                    }

                                    // A zero Antal is replaced by 1 only for the per-unit
                                    // division; SalesQty below still uses the raw Antal, so Antal
                                    // 0 with Netto 50 gives net 50 and SalesQty 0.
                                    decimal quantity = Convert.ToDecimal(dr["Antal"]);
                                    if (quantity == 0)
                                    {
                                        quantity = 1;
                                    }

                                    salesDepartment.Account = dr["FKonto"] == DBNull.Value ? "" : Convert.ToString(dr["FKonto"]);
                                    salesDepartment.Discount = discount;
                                    salesDepartment.GruppId = Convert.ToInt32(dr["Varugrupp"]);
                                    salesDepartment.IncomeAccount = dr["iKonto"] == DBNull.Value ? "" : Convert.ToString(dr["iKonto"]);
                                    salesDepartment.Name = dr["Text"] == DBNull.Value ? "" : Convert.ToString(dr["Text"]);
                                    salesDepartment.SalesAccount = dr["Konto"] == DBNull.Value ? "" : Convert.ToString(dr["Konto"]);
                                    salesDepartment.SalesId = -1;
                                    salesDepartment.SpcsAccount = dr["SPCSKonto"] == DBNull.Value ? "" : Convert.ToString(dr["SPCSKonto"]);
                                    // Unlike the group and text branches, a NULL MomsTyp is not
                                    // replaced by "0" here; Convert.ToString turns DBNull into an
                                    // empty string, so GetVat receives "".
                                    salesDepartment.Vat = GetVat(Convert.ToString(dr["MomsTyp"]).Trim());
                                    // Vmb is true unless VMB is exactly "N" (ordinal,
                                    // case-sensitive); a NULL VMB becomes "" and therefore counts
                                    // as true here, whereas the other branches treat NULL as
                                    // false.
                                    salesDepartment.Vmb = !(string.CompareOrdinal(Convert.ToString(dr["VMB"]), "N") == 0);
                                    salesDepartment.SalesItem = item;
                                    // Amounts are stored per unit: Netto 300, Moms 75 and Antal 3
                                    // give 100 net and 25 VAT.
                                    salesDepartment.SalesNetAmount = Convert.ToDecimal(dr["Netto"]) / quantity;
                                    salesDepartment.SalesVatAmount = Convert.ToDecimal(dr["Moms"]) / quantity;
                                    if (invoiceOrCredit)
                                    {
                                        salesDepartment.SalesQty = Convert.ToDecimal(dr["Antal"]) * -1;
                                        // The buy price is per unit, after currency conversion and
                                        // supplier discount, and takes the sign of the row.
                                        salesDepartment.BuyPrice = inPris * -1;
                                    }
                                    else
                                    {
                                        salesDepartment.SalesQty = Convert.ToDecimal(dr["Antal"]);
                                        salesDepartment.BuyPrice = inPris;
                                    }
                                }
                                catch (Exception e)
                                {
                                    errorLogger.LogError(new Exception("InvoiceNumber: " + invoiceNumber + " | Här är det en artikel (SalesDepartment)", e));
                                    throw;
                                }

                                // tempSum adds per-unit amounts, so the row above contributes 125,
                                // not 375.
                                tempSum += salesDepartment.SalesNetAmount + salesDepartment.SalesVatAmount;
                                sale.SalesDepartments.Add(salesDepartment);

                                #endregion
                            }
                            else
                            {
                                // After trimming, a VaruKod of exactly "grupp--" marks a sale
                                // against the product group itself: there is no SalesItem and
                                // BuyPrice is 0.
                                if (Convert.ToString(dr["varukod"]).Trim().CompareTo("grupp--") == 0)
                                {
                                    // Är det helt vanlig POS försäljning ska det göras försäljningar mot grupperna
                                    #region Grupper

                                    try
                                    {
                                        decimal discount = 0;

                                        if (dr["Rabatt"] != DBNull.Value)
                                            discount = CalculateDiscount(Convert.ToString(dr["Rabatt"]), Convert.ToDecimal(dr["Netto"]));

                                        decimal quantity = Convert.ToDecimal(dr["Antal"]);
                                        if (quantity == 0)
                                        {
                                            quantity = 1;
                                        }
                                        SalesDepartment newSalesDepartment = new SalesDepartment();
                                        newSalesDepartment.Account = dr["FKonto"] == DBNull.Value ? "" : Convert.ToString(dr["FKonto"]);
                                        newSalesDepartment.Discount = discount;
                                        newSalesDepartment.GruppId = Convert.ToInt32(dr["Varugrupp"]);
                                        newSalesDepartment.IncomeAccount = dr["iKonto"] == DBNull.Value ? "" : Convert.ToString(dr["iKonto"]);
                                        newSalesDepartment.Name = dr["Text"] == DBNull.Value ? "" : Convert.ToString(dr["Text"]);
                                        newSalesDepartment.SalesAccount = dr["Konto"] == DBNull.Value ? "" : Convert.ToString(dr["Konto"]);
                                        newSalesDepartment.SalesId = -1;
                                        newSalesDepartment.SpcsAccount = dr["SPCSKonto"] == DBNull.Value ? "" : Convert.ToString(dr["SPCSKonto"]);
                                        // A NULL MomsTyp is passed to GetVat as "0", and a NULL
                                        // VMB makes Vmb false.
                                        newSalesDepartment.Vat = GetVat(dr["MomsTyp"] == DBNull.Value ? "0" : Convert.ToString(dr["MomsTyp"]).Trim());
                                        newSalesDepartment.Vmb = !(dr["VMB"] == DBNull.Value || string.CompareOrdinal(Convert.ToString(dr["VMB"]), "N") == 0);
                                        newSalesDepartment.SalesItem = null;
                                        newSalesDepartment.SalesNetAmount = Convert.ToDecimal(dr["Netto"]) / quantity;
                                        newSalesDepartment.SalesVatAmount = Convert.ToDecimal(dr["Moms"]) / quantity;
                                        if (invoiceOrCredit)
                                        {
                                            newSalesDepartment.SalesQty = Convert.ToDecimal(dr["Antal"]) * -1;
                                        }
                                        else
                                        {
                                            newSalesDepartment.SalesQty = Convert.ToDecimal(dr["Antal"]);
                                        }
                                        newSalesDepartment.BuyPrice = 0;

                                        tempSum += newSalesDepartment.SalesNetAmount + newSalesDepartment.SalesVatAmount;

                                        sale.SalesDepartments.Add(newSalesDepartment);
                                    }
                                    catch (Exception e)
                                    {
                                        errorLogger.LogError(new Exception("InvoiceNumber: " + invoiceNumber + " | Här är det en gruppförsäljning", e));
                                        throw;
                                    }

                                    #endregion
                                }

                                else
                                {
                                    // Rows whose VaruKod is PRES, DEPO or $$T are skipped without
                                    // a log entry; these comparisons are exact and untrimmed,
                                    // unlike the "grupp--" check.
                                    if (Convert.ToString(dr["varukod"]) != "PRES" && Convert.ToString(dr["varukod"]) != "DEPO" && Convert.ToString(dr["varukod"]).CompareTo("$$T") != 0)
                                    {
                                        // Convert.ToString turns a NULL Artikelnr into "", so such
                                        // rows fall through to the logging branch.
                                        if (Convert.ToString(dr["Artikelnr"]).Trim().CompareTo("##$$T$$##") == 0)
                                        {
                                            #region Textrad i grupp

                                            try
                                            {
                                                // A text row without a product group is dropped
                                                // silently and adds nothing to tempSum.
                                                if (dr["Varugrupp"] != DBNull.Value)
                                                {
                                                    decimal discount = 0;
                                                    if (dr["Rabatt"] != DBNull.Value)
                                                    {
                                                        discount = CalculateDiscount(Convert.ToString(dr["Rabatt"]), Convert.ToDecimal(dr["Netto"]));
                                                    }

                                                    decimal quantity = Convert.ToDecimal(dr["Antal"]);
                                                    if (quantity == 0)
                                                    {
                                                        quantity = 1;
                                                    }
                                                    SalesDepartment newSalesDepartment = new SalesDepartment();
                                                    newSalesDepartment.Account = dr["FKonto"] == DBNull.Value ? "" : Convert.ToString(dr["FKonto"]);
                                                    newSalesDepartment.Discount = discount;
                                                    newSalesDepartment.GruppId = Convert.ToInt32(dr["Varugrupp"]);
                                                    newSalesDepartment.IncomeAccount = dr["iKonto"] == DBNull.Value ? "" : Convert.ToString(dr["iKonto"]);
                                                    newSalesDepartment.Name = dr["Text"] == DBNull.Value ? "" : Convert.ToString(dr["Text"]);
                                                    newSalesDepartment.SalesAccount = dr["Konto"] == DBNull.Value ? "" : Convert.ToString(dr["Konto"]);
                                                    newSalesDepartment.SalesId = -1;
                                                    newSalesDepartment.SpcsAccount = dr["SPCSKonto"] == DBNull.Value ? "" : Convert.ToString(dr["SPCSKonto"]);
                                                    newSalesDepartment.Vat = GetVat(dr["MomsTyp"] == DBNull.Value ? "0" : Convert.ToString(dr["MomsTyp"]).Trim());
                                                    newSalesDepartment.Vmb = !(dr["VMB"] == DBNull.Value || string.CompareOrdinal(Convert.ToString(dr["VMB"]), "N") == 0);
                                                    newSalesDepartment.SalesItem = null;
                                                    newSalesDepartment.SalesNetAmount = Convert.ToDecimal(dr["Netto"]) / quantity;
                                                    newSalesDepartment.SalesVatAmount = Convert.ToDecimal(dr["Moms"]) / quantity;
                                                    if (invoiceOrCredit)
                                                    {
                                                        newSalesDepartment.SalesQty = Convert.ToDecimal(dr["Antal"]) * -1;
                                                    }
                                                    else
                                                    {
                                                        newSalesDepartment.SalesQty = Convert.ToDecimal(dr["Antal"]);
                                                    }
                                                    newSalesDepartment.BuyPrice = 0;
                                                    tempSum += newSalesDepartment.SalesNetAmount + newSalesDepartment.SalesVatAmount;
                                                    sale.SalesDepartments.Add(newSalesDepartment);
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                errorLogger.LogError(new Exception("InvoiceNumber: " + invoiceNumber + " | Här är det en textrad", e));
                                                throw;
                                            }

                                            #endregion
                                        }

                                        else
                                        {
                                            // Unrecognised rows are logged with "N/A" for NULL
                                            // fields and skipped; the sale is still returned
                                            // without them.
                                            String nVarukod = dr["Varukod"] == DBNull.Value ? "N/A" : Convert.ToString(dr["Varukod"]);
                                            String nVarugrupp = dr["Varugrupp"] == DBNull.Value ? "N/A" : Convert.ToString(dr["Varugrupp"]);
                                            String nArtikelnr = dr["Artikelnr"] == DBNull.Value ? "N/A" : Convert.ToString(dr["Artikelnr"]);

                                            var logString = String.Format(@"Raden kan inte identifieras med något av de fallen som är implementerade. Fakturanr: '{0}' Varukod: '{1}' Varugrupp: '{2}' Artikelnr: '{3}'",
                                                                            invoiceNumber, nVarukod, nVarugrupp, nArtikelnr);
                                            errorLogger.LogError(logString);
                                        }
                                    }
                                }
                            }
                        }
                        // The reader and command are released before the payment lookup so the
                        // helper can run its own command on connection c; the finally block
                        // repeats these calls.
                        if (dr != null)
                            dr.Close();

                        if (cmd != null)
                            cmd.Dispose();

                        // Payments come from the same connection, using the invoice number and the
                        // per-unit total collected above.
                        sale.Payments = HelpClasses.PaymentDBHelper.GetPaymentTypesFromDatabase(c, invoiceNumber, tempSum);

                        if (customerId.HasValue)
                        {
                            try
                            {
                                // A customer lookup failure is logged with the customer id and
                                // rethrown, which makes the whole invoice fail.
                                sale.StoreCustomer = ((IZendeTra)this).GetCustomer(store, customerId.Value);
                            }
                            catch (Exception e)
                            {
                                errorLogger.LogError(new Exception(String.Format("InvoiceNumber: {0} CustomerID {1} | Skapa upp kund (GetCustomer)", invoiceNumber, customerId ?? -1), e));
                                throw;
                            }
                        }
                    }

                    else
                        sale = null;
                }
                return sale;
            }
            catch (Exception e)
            {
                // Wraps the original exception with the method name for the log but rethrows the
                // original one, so callers see the underlying error.
                errorLogger.LogError(new Exception("GetInvoiceSale()", e));
                throw;
            }
            finally
            {
                if (dr != null)
                    dr.Close();

                if (cmd != null)
                    cmd.Dispose();

                if (con != null)
                    con.Dispose();
            }
        }

        #endregion

        #region Store Customers

        /// <summary>
        /// Left joins keep customers who have no BetVillkor, LevSatt, LevVillkor or KundKategori
        /// link; the joined code and name columns are aliased with bv, ls and lv prefixes so they
        /// don't clash, while KundKategori columns come through under their own names.
        /// </summary>
        List<StoreCustomer> IZendeTra.GetCustomers(Store store)
        {
            List<StoreCustomer> customers;

            try
            {
                using (SqlConnection c = CreateConnection())
                {
                    using (SqlCommand cmd = new SqlCommand(
                        @"select k.*, bv.Kod as bvKod, bv.Benamning as bvBenamning, bv.Dagar as bvDagar, ls.Kod as lsKod, ls.Benamning as lsBenamning, lv.Kod as lvKod, lv.Benamning as lvBenamning, kk.* from Kundregister k left outer join BetVillkor bv on k.BetVLopNr = bv.LopNr left outer join LevSatt ls on k.LevSLopNr = ls.LopNr left outer join LevVillkor lv on k.LevVLopNr = lv.LopNr left outer join KundKategori kk on k.KategoriLopNr = kk.LopNr",
                        c))
                    {
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            // The helper reads the whole reader while it is still open inside the
                            // using blocks; _hasFaktInkM tells it whether the FaktInkM column can
                            // be read.
                            customers = HelpClasses.StoreCustomerDBHelper.GetCustomersFromReader(store, dr, _hasFaktInkM);
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is logged; a mapping failure inside the helper propagates
                // without a log entry here.
                errorLogger.LogError(ex);
                throw;
            }
            return customers;
        }

        #endregion
    }
}
