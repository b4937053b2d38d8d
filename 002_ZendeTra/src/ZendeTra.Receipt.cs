/*
 * Rebuilds one receipt as a BRILEVIO.Models.Sales by reading its lines from varuaterkop and
 * varuforsalj in one UNION ALL query, then loading its payments and its linked customer. Each row
 * is classified by its Varukod as an item sale, a "grupp--" group sale or a "P" gift card, and
 * each of these becomes one SalesDepartment; net and VAT amounts from varuaterkop rows are
 * negated. Buy prices come from Inpris, converted through the Valuta table and reduced by a Lev
 * percentage, or, when Inpris is null, are estimated from a sell price and a margin. The running
 * net-plus-VAT total is passed to PaymentDBHelper. The main reader must be closed before the
 * payment and customer queries reuse its connection, so lookups made while it is open use their
 * own connections.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using ZendeTra.HelpClasses;

namespace ZendeTra
{
    public sealed partial class ZendeTra : IZendeTra
    {
        /// <summary>
        /// Explicit interface implementation, so it is reached only through an IZendeTra reference.
        /// It returns null when neither table has a row for recieptNumber. Every failure is logged
        /// through errorLogger and rethrown rather than swallowed, so callers see the original
        /// exception.
        /// </summary>
        BRILEVIO.Models.Sales IZendeTra.GetReciept(int recieptNumber, BRILEVIO.Models.Store store)
        {
            // Declared outside the try so the finally block can dispose whichever command is
            // current, including the second one created for the customer lookup.
            SqlCommand cmd = null;
            // Also declared outside the try so the finally block can close the reader on any exit
            // path. It is reassigned for the customer query.
            SqlDataReader reader = null;

            // Kept outside the try so the outer catch can include it in the log message. It stays
            // null when the receipt has no KundStat row.
            int? customerId = null;
            // Running sum of SalesNetAmount plus SalesVatAmount over every department added below,
            // with signs already applied. PaymentDBHelper receives it after the loop.
            decimal receiptTotal = 0;
            try
            {
                // The connection is shared by the main query, the payment helper and the customer
                // query. Only one reader can be open on it without MARS, so the per-row lookups
                // open their own connections.
                using (
                    var conn = CreateConnection())
                {
                    // Only the first row read supplies the receipt header fields. Every row is
                    // assumed to share them because all rows match the same forsnr.
                    var firstSalesRow = true;
                    // Both branches return the same column list and differ only in the IsNegative
                    // literal and the source table. This lets one loop handle returns from
                    // varuaterkop and sales from varuforsalj. All joins are outer joins, so an
                    // item missing from konfektyr or vargrupp still yields a row, with nulls in
                    // those columns.
                    cmd = new SqlCommand(@"SELECT 'true' AS IsNegative
                                                        , va.LopNr
		                                                , va.SaldDatum, va.Datum, va.Klockslag, va.Sign, va.ForsNr, va.TerminalId
		                                                , va.Varukod, va.NettoBelopp, va.MomsBelopp, va.Qty, va.Varugrupp
		                                                , vfr.Rabatt
			                                            , k.Inpris, k.Pris, k.Lev, k.Streckkod, k.Katalognr, k.VaruBeskrivning
			                                            , k.Frifalt1, k.Frifalt2, k.Frifalt3, k.Frifalt4, k.Artikelnr, k.Lagersaldo, k.Enhet
			                                            , vg.Moms, vg.FKonto, vg.GruppID, vg.iKonto, vg.FKonto
			                                            , vg.Text, vg.Konto, vg.SPCSKonto, vg.VMB
			                                            , lr.Valuta
                                                FROM varuaterkop va
                                                LEFT OUTER JOIN VaruForsRab vfr
	                                                ON (vfr.LopNrVF = va.LopNr and vfr.ForsNr = va.ForsNr) 
                                                LEFT OUTER JOIN vargrupp vg 
	                                                ON va.Varugrupp = vg.GruppID 
                                                LEFT OUTER JOIN konfektyr k
	                                                ON va.varukod = k.varukod
                                                LEFT OUTER JOIN levreg lr
                                                    on k.LevID = lr.LopNr
                                                WHERE va.forsnr = @recieptnumber
                                                UNION ALL
                                                (
	                                                SELECT 'false' AS IsNegative
                                                            , vf.LopNr
                                                            , vf.SaldDatum, vf.Datum, vf.Klockslag, vf.Sign, vf.ForsNr, vf.TerminalId
                                                            , vf.Varukod, vf.NettoBelopp, vf.MomsBelopp, vf.Qty, vf.Varugrupp
			                                                , vfr.Rabatt
			                                                , k.Inpris, k.Pris, k.Lev, k.Streckkod, k.Katalognr, k.VaruBeskrivning
			                                                , k.Frifalt1, k.Frifalt2, k.Frifalt3, k.Frifalt4, k.Artikelnr, k.Lagersaldo, k.Enhet
			                                                , vg.Moms, vg.FKonto, vg.GruppID, vg.iKonto, vg.FKonto
			                                                , vg.Text, vg.Konto, vg.SPCSKonto, vg.VMB
			                                                , lr.Valuta
	                                                FROM varuforsalj vf
	                                                LEFT OUTER JOIN VaruForsRab vfr
		                                                ON (vfr.LopNrVF = vf.LopNr and vfr.ForsNr = vf.ForsNr) 
	                                                LEFT OUTER JOIN vargrupp vg
		                                                ON vf.Varugrupp = vg.GruppID 
	                                                LEFT OUTER JOIN konfektyr k
		                                                ON vf.varukod = k.varukod 
                                                    LEFT OUTER JOIN levreg lr
                                                        ON k.LevID = lr.LopNr
	                                                WHERE vf.forsnr = @recieptnumber)",
                      conn);

                    // The parameter name carries no "@" prefix; SqlClient matches it to
                    // @recieptnumber in the query text. Both union branches use this single value.
                    var forsNrParam = new SqlParameter("recieptnumber", System.Data.SqlDbType.Int)
                    {
                        Value = recieptNumber
                    };

                    cmd.Parameters.Add(forsNrParam);

                    // Executes the query on conn and keeps this reader open for the whole row loop
                    // that follows.
                    reader = cmd.ExecuteReader();

                    // When neither table has a matching row, control skips straight to the return
                    // of null at the end of the using block.
                    if (reader.HasRows)
                    {
                        // SalesDepartments starts empty and gains at most one department per row.
                        // Rows whose Varukod fits none of the three recognised shapes add nothing.
                        var sales = new BRILEVIO.Models.Sales { SalesDepartments = new List<BRILEVIO.Models.SalesDepartment>() };

                        while (reader.Read())
                        {
                            // Any value other than the literal "false" counts as negative, so rows
                            // from the varuaterkop branch of the union are treated as returns.
                            var isNegative = Convert.ToString(reader["IsNegative"]) != "false";

                            // Header parsing failures are logged with the receipt number and
                            // rethrown, which aborts the whole receipt.
                            if (firstSalesRow)
                            {
                                try
                                {
                                    // Dates are split on '-' and read as year, month, day in that
                                    // order. "2020-05-17" gives 2020, 5 and 17. A string without
                                    // three parts makes the indexing below throw.
                                    var saldDate =
                                        Convert.ToString(reader["SaldDatum"]).Split('-');

                                    var date =
                                        Convert.ToString(reader["Datum"]).Split('-');

                                    // Only the hour and minute parts are used. "14:32" gives
                                    // 14:32:00, and any seconds part is dropped because the
                                    // constructors below pass 0.
                                    var time =
                                        Convert.ToString(reader["Klockslag"]).Split(':');

                                    sales.Clerk = Convert.ToString(reader["Sign"]).Trim();
                                    // The header Id is fixed at -1 here rather than read from the
                                    // database.
                                    sales.Id = -1;
                                    sales.ReceiptNumber = Convert.ToInt32(reader["Forsnr"]);
                                    // SalesDate combines SaldDatum with Klockslag.
                                    // CashRegisterDate below combines Datum with the same time of
                                    // day, so the two can differ only in their date.
                                    sales.SalesDate =
                                        new DateTime(
                                            Convert.ToInt32(saldDate[0]),
                                            Convert.ToInt32(saldDate[1]),
                                            Convert.ToInt32(saldDate[2]),
                                            Convert.ToInt32(time[0]),
                                            Convert.ToInt32(time[1]),
                                            0);

                                    sales.CashRegisterDate =
                                        new DateTime(
                                            Convert.ToInt32(date[0]),
                                            Convert.ToInt32(date[1]),
                                            Convert.ToInt32(date[2]),
                                            Convert.ToInt32(time[0]),
                                            Convert.ToInt32(time[1]),
                                            0);
                                    // StoreId comes from the store argument, not from any column,
                                    // so the caller must pass the store the receipt belongs to.
                                    sales.StoreId = store.Id;
                                    sales.TerminalId = Convert.ToString(reader["TerminalId"]);
                                }
                                catch (Exception ex)
                                {
                                    errorLogger.LogError(
                                        $"GetReciept | FirstSalesRow (Recieptnumber: {recieptNumber}", ex);

                                    throw;
                                }
                            }

                            // Cleared after every row, so the header block above runs exactly once
                            // per call.
                            firstSalesRow = false;

                            int itemId;
                            // A Varukod that parses as an integer marks an item sale. This branch
                            // always ends in continue or a rethrow, so such rows never reach the
                            // "grupp--" or "P" checks below.
                            if (
                                Int32.TryParse(
                                    Convert.ToString(reader["Varukod"]),
                                    out itemId))
                            {
                                // The default margin of 100 makes the estimated buy price exMva -
                                // exMva*1 = 0 unless a group margin or a standard margin replaces
                                // it.
                                decimal marginal = 100;
                                decimal buyPrice;
                                // With no Inpris, the buy price is estimated as the ex-VAT sell
                                // price minus the margin percentage. The else branch below instead
                                // starts from Inpris.
                                if (reader["InPris"] == DBNull.Value)
                                {
                                    var hasMarginal = false;
                                    // A separate connection is needed because the main reader is
                                    // still open on conn. When several Marginal rows come back,
                                    // the last non-null one wins.
                                    if (_hasMargin)
                                        using (var tmpConn = CreateConnection())
                                            using (
                                                var cmd2 =
                                                    new SqlCommand(
                                                        @"select Marginal
                                                                    from vargrupp
                                                                    where GruppID = @GruppID;",
                                                        tmpConn))
                                            {
                                                cmd2.Parameters.AddWithValue("GruppID", Convert.ToInt32(reader["GruppID"]));
                                                using (var reader2 = cmd2.ExecuteReader())
                                                    if (reader2.HasRows)
                                                        while (reader2.Read())
                                                            if (reader2["Marginal"] != DBNull.Value)
                                                            {
                                                                marginal = Convert.ToDecimal(reader2["Marginal"]);
                                                                hasMarginal = true;
                                                            }
                                            }
                                    // The company-wide StdMarg is used only when no group margin
                                    // was found. Its value is converted to an integer before it is
                                    // assigned to marginal.
                                    if (_hasStandardMargin && !hasMarginal)
                                        using (var tmpConn = CreateConnection())
                                            using (
                                                var cmd2 =
                                                    new SqlCommand(
                                                        @"SELECT StdMarg
                                                                                FROM foretag;",
                                                        tmpConn))
                                                using (var reader2 = cmd2.ExecuteReader())
                                                    if (reader2.HasRows)
                                                        while (reader2.Read())
                                                            if (reader2["StdMarg"] != DBNull.Value)
                                                                marginal = Convert.ToInt32(reader2["StdMarg"]);

                                    // A stored Pris that is non-null and non-zero is used as the
                                    // sell price. Otherwise the sell price is derived from the
                                    // sold amounts.
                                    if (reader["Pris"] != DBNull.Value &&
                                        Convert.ToDecimal(reader["Pris"]) != 0)
                                    {
                                        var sellPrice = Convert.ToDecimal(reader["Pris"]);

                                        var mva = GetVat(Convert.ToString(reader["Moms"]).Trim());
                                        // The price is divided by whatever GetVat returns for the
                                        // Moms code, falling back to 1 when that is zero. If
                                        // GetVat returned 1.25, a Pris of 125 would give exMva
                                        // 100.
                                        var exMva = sellPrice/(mva == 0 ? 1 : mva);

                                        // With exMva 100 and marginal 40, buyPrice = 100 -
                                        // 100*0.40 = 60.
                                        buyPrice = exMva - (exMva*(marginal/100));
                                    }
                                    else
                                    {
                                        // Derived path. NettoBelopp plus MomsBelopp is multiplied
                                        // by Qty, the discount is added back, and the result is
                                        // divided by Qty.
                                        var amount = Convert.ToDecimal(reader["NettoBelopp"]) +
                                                     Convert.ToDecimal(reader["MomsBelopp"]);
                                        var qty = Convert.ToDecimal(reader["Qty"]);
                                        var salesAmount = amount*qty;
                                        var discount = (reader["Rabatt"] == DBNull.Value)
                                            ? 0
                                            : Convert.ToDecimal(reader["Rabatt"]);

                                        // The discount is negated on return rows, which keeps its
                                        // sign in step with the amounts on that row.
                                        if (isNegative)
                                            discount = discount*-1;

                                        decimal sellPrice;
                                        // Example: Netto 80, Moms 20, Qty 2, Rabatt 10 on a sale
                                        // row gives (100*2 + 10) / 2 = 105. A Qty of 0 divides by
                                        // 1 instead of throwing.
                                        sellPrice = (salesAmount + discount)/(qty == 0 ? 1 : qty);

                                        var mva = GetVat(Convert.ToString(reader["Moms"]).Trim());
                                        var exMva = sellPrice/(mva == 0 ? 1 : mva);

                                        buyPrice = exMva - (exMva*(marginal/100));
                                    }
                                }
                                else
                                {
                                    // Inpris path. The stored purchase price is the starting
                                    // point, and it may be converted by currency and reduced by
                                    // the Lev percentage below.
                                    buyPrice = (reader["Inpris"] == DBNull.Value)
                                        ? 0
                                        : Convert.ToDecimal(reader["Inpris"]);

                                    // A null Valuta becomes "", which skips the conversion
                                    // entirely.
                                    var currency = (reader["Valuta"] == DBNull.Value)
                                        ? ""
                                        : Convert.ToString(reader["Valuta"]);

                                    // The rate lookup runs only when the supplier's currency
                                    // differs from _currency after trimming both and ignoring
                                    // case.
                                    if (currency != "" && currency.Trim().ToLower() != _currency.Trim().ToLower())
                                        using (var tmpConn = CreateConnection())
                                            using (
                                                var cmd2 =
                                                    new SqlCommand(
                                                        @"select KURS
                                                                    from Valuta
                                                                    where DatumFrom <= @date
                                                                    and DatumTom >= @date
                                                                    and Valuta = @currency
                                                                    order by DatumTom;

                                                                    select KURS
                                                                    from Valuta
                                                                    where Valuta = @currency
                                                                    order by DatumTom",
                                                        tmpConn))
                                            {
                                                // Both result sets share these parameters. The first
                                                // set keeps rates whose DatumFrom..DatumTom range
                                                // contains the current time, and the second set
                                                // holds every rate for the currency.
                                                cmd2.Parameters.Add(new SqlParameter("date", System.Data.SqlDbType.Char)
                                                {
                                                    Value = DateTime.Now
                                                });

                                                cmd2.Parameters.Add(new SqlParameter("currency", System.Data.SqlDbType.Char)
                                                {
                                                    Value = currency
                                                });

                                                // Only one of the two result sets is used. The
                                                // second is read only when the first has no rows.
                                                using (var reader2 = cmd2.ExecuteReader())
                                                {
                                                    if (reader2.HasRows)
                                                    {
                                                        decimal valueFrom = 1;
                                                        // Rows are ordered by DatumTom, and each iteration
                                                        // overwrites valueFrom, so the rate kept is the one
                                                        // with the latest DatumTom. A null or zero KURS
                                                        // counts as 1, which leaves the price unchanged.
                                                        while (reader2.Read())
                                                            valueFrom = (reader2["KURS"] == DBNull.Value)
                                                                ? 1
                                                                : ((Convert.ToDecimal(reader2["KURS"]) == 0)
                                                                    ? 1
                                                                    : Convert.ToDecimal(reader2["KURS"]));

                                                        // The purchase price is divided by the rate. An
                                                        // Inpris of 100 with KURS 10 gives a buyPrice of 10.
                                                        buyPrice = buyPrice/valueFrom;
                                                    }
                                                    else if (reader2.NextResult())
                                                    {
                                                        // Fallback when no rate covers the current time: the
                                                        // rate with the latest DatumTom is used, with the
                                                        // same null and zero handling as above.
                                                        if (reader2.HasRows)
                                                        {
                                                            decimal valueTo = 1;
                                                            while (reader2.Read())
                                                                valueTo = (reader2["KURS"] == DBNull.Value)
                                                                    ? 1
                                                                    : ((Convert.ToDecimal(reader2["KURS"]) == 0)
                                                                        ? 1
                                                                        : Convert.ToDecimal(reader2["KURS"]));

                                                            buyPrice = buyPrice/valueTo;
                                                        }
                                                    }
                                                }
                                            }

                                    // The Lev column is read as a percentage to deduct. Any value
                                    // that does not parse as a number leaves the buy price
                                    // unchanged.
                                    var supplierAlepa = (reader["Lev"] == DBNull.Value)
                                        ? ""
                                        : Convert.ToString(reader["Lev"]);

                                    decimal percentateForSupplier;
                                    // Parsed with _swedishCultureInfo and NumberStyles.Any. A
                                    // value that parses to 12.5 gives buyPrice*(1 - 0.125), so 100
                                    // becomes 87.5.
                                    if (Decimal.TryParse(supplierAlepa, NumberStyles.Any, _swedishCultureInfo,
                                        out percentateForSupplier))
                                        buyPrice = buyPrice*(1 - (percentateForSupplier/100));
                                }

                                BRILEVIO.Models.SalesItem salesItem;
                                try
                                {
                                    // Copies the konfektyr columns into an item. Null free-text
                                    // fields become "", null Pris and Lagersaldo become 0, and
                                    // Supplier is always null here.
                                    salesItem = new BRILEVIO.Models.SalesItem
                                    {
                                        Barcode = Convert.ToString(reader["Streckkod"]),
                                        BuyPrice = buyPrice,
                                        CatalogNumber = (reader["Katalognr"] == DBNull.Value)
                                            ? ""
                                            : Convert.ToString(reader["Katalognr"]),
                                        Description = Convert.ToString(reader["VaruBeskrivning"]).Trim(),
                                        Extra1 = (reader["Frifalt1"] == DBNull.Value)
                                            ? ""
                                            : Convert.ToString(reader["Frifalt1"]),
                                        Extra2 = (reader["Frifalt2"] == DBNull.Value)
                                            ? ""
                                            : Convert.ToString(reader["Frifalt2"]),
                                        Extra3 = (reader["Frifalt3"] == DBNull.Value)
                                            ? ""
                                            : Convert.ToString(reader["Frifalt3"]),
                                        Extra4 = (reader["Frifalt4"] == DBNull.Value)
                                            ? ""
                                            : Convert.ToString(reader["Frifalt4"]),
                                        Id = -1,
                                        ItemId = Convert.ToInt32(reader["Varukod"]),
                                        ItemNumber = Convert.ToString(reader["Artikelnr"]).TrimEnd(),
                                        SellPrice = (reader["Pris"] == DBNull.Value)
                                            ? 0
                                            : Convert.ToDecimal(reader["Pris"]),
                                        StorageAmount = (reader["Lagersaldo"] == DBNull.Value)
                                            ? 0
                                            : Convert.ToDecimal(reader["Lagersaldo"]),
                                        Supplier = null,
                                        Unit = CheckUnit(Convert.ToString(reader["Enhet"]))
                                    };
                                }
                                catch (Exception ex)
                                {
                                    // Logs the receipt number and Varukod of the failing row, then
                                    // rethrows, which aborts the receipt.
                                    errorLogger.LogError(
                                        $"GetReciept | Artikelförsäljning | SalesItem (Recieptnumber: {recieptNumber}, ItemID: {Convert.ToString(reader["Varukod"])}", ex);

                                    throw;
                                }

                                try
                                {
                                    // The department carries the vargrupp account data for the
                                    // item row together with its signed amounts, quantity and buy
                                    // price.
                                    var salesDepartment = new BRILEVIO.Models.SalesDepartment();

                                    salesDepartment.Account = Convert.ToString(reader["FKonto"]);
                                    // This discount keeps its stored sign. Only the local copy
                                    // used for the price estimate above was negated for returns.
                                    salesDepartment.Discount = (reader["Rabatt"] == DBNull.Value)
                                        ? 0
                                        : Convert.ToDecimal(reader["Rabatt"]);
                                    salesDepartment.GruppId = Convert.ToInt32(reader["GruppID"]);
                                    salesDepartment.IncomeAccount = (reader["iKonto"] == DBNull.Value)
                                        ? ""
                                        : Convert.ToString(reader["iKonto"]);
                                    salesDepartment.Name = Convert.ToString(reader["Text"]).Trim();
                                    salesDepartment.SalesAccount = (reader["Konto"] == DBNull.Value)
                                        ? ""
                                        : Convert.ToString(reader["Konto"]);
                                    salesDepartment.SalesId = -1;
                                    salesDepartment.SpcsAccount = (reader["SPCSKonto"] == DBNull.Value)
                                        ? ""
                                        : Convert.ToString(reader["SPCSKonto"]);
                                    salesDepartment.Vat = GetVat(Convert.ToString(reader["Moms"]).Trim());
                                    // Vmb is true for any VMB value other than exactly "N",
                                    // including null.
                                    salesDepartment.Vmb = string.CompareOrdinal(Convert.ToString(reader["VMB"]), "N") != 0;

                                    salesDepartment.SalesItem = salesItem;

                                    var amount = Convert.ToDecimal(reader["NettoBelopp"]);
                                    var amountVat = Convert.ToDecimal(reader["MomsBelopp"]);
                                    var qty = Convert.ToDecimal(reader["Qty"]);

                                    // Net and VAT amounts follow the row's source: negated for
                                    // varuaterkop rows and kept as stored for varuforsalj rows.
                                    if (isNegative)
                                    {
                                        salesDepartment.SalesNetAmount = amount*-1;
                                        salesDepartment.SalesVatAmount = amountVat*-1;
                                        // Qty and BuyPrice are negated when isNegative agrees with
                                        // a non-negative amount. A return row with Netto 80 and
                                        // Qty 1 therefore gets net -80, qty -1 and a negative buy
                                        // price, while a return row already stored as -80 keeps
                                        // qty 1.
                                        if (amount < 0)
                                        {
                                            salesDepartment.SalesQty = qty;
                                            salesDepartment.BuyPrice = buyPrice;
                                        }
                                        else
                                        {
                                            salesDepartment.SalesQty = qty* -1;
                                            salesDepartment.BuyPrice = buyPrice*-1;
                                        }                                    
                                    }
                                    else
                                    {
                                        salesDepartment.SalesNetAmount = amount;
                                        salesDepartment.SalesVatAmount = amountVat;
                                        // On a sale row, a negative stored amount flips Qty and
                                        // BuyPrice so they carry the same sign as the amount.
                                        if (amount < 0)
                                        {
                                            salesDepartment.SalesQty = qty * -1;
                                            salesDepartment.BuyPrice = buyPrice*-1;
                                        }
                                        else
                                        {
                                            salesDepartment.SalesQty = qty;
                                            salesDepartment.BuyPrice = buyPrice;
                                        }       
                                    }

                                    // Adds this line's signed gross value to the total that is
                                    // later handed to the payment helper.
                                    receiptTotal = receiptTotal + salesDepartment.SalesNetAmount + salesDepartment.SalesVatAmount;

                                    sales.SalesDepartments.Add(salesDepartment);

                                    // Skips the group and gift card checks for this row.
                                    continue;
                                }
                                catch (Exception ex)
                                {
                                    errorLogger.LogError(
                                        $"GetReciept | Artikelförsäljning | SalesDepartment (Recieptnumber: {recieptNumber}, ItemID: {Convert.ToString(reader["Varukod"])}", ex);

                                    throw;
                                }
                            }

                            // Group sale rows are recognised by a trimmed Varukod of exactly
                            // "grupp--", compared ordinally and so case-sensitively.
                            if (string.Compare(Convert.ToString(reader["varukod"]).Trim(), "grupp--", StringComparison.Ordinal) == 0)
                            {
                                try
                                {
                                    // A group row without GruppID is logged and skipped, with no
                                    // exception and no department added.
                                    if (reader["GruppID"] != null && reader["GruppID"] != DBNull.Value)
                                    {
                                        // Same margin lookup as the item path: the group Marginal
                                        // first, then StdMarg, otherwise the default 100, which
                                        // yields a buy price of 0.
                                        decimal marginal = 100;
                                        var hasMarginal = false;
                                        if (_hasMargin)
                                            using (var tmpConn = CreateConnection())
                                                using (
                                                    var cmd2 =
                                                        new SqlCommand(
                                                            @"select Marginal
                                                                    from vargrupp
                                                                    where GruppID = @GruppID;",
                                                            tmpConn))
                                                {
                                                    cmd2.Parameters.AddWithValue("GruppID", Convert.ToInt32(reader["GruppID"]));
                                                    using (var reader2 = cmd2.ExecuteReader())
                                                        if (reader2.HasRows)
                                                            while (reader2.Read())
                                                                if (reader2["Marginal"] != DBNull.Value)
                                                                {
                                                                    marginal = Convert.ToDecimal(reader2["Marginal"]);
                                                                    hasMarginal = true;
                                                                }
                                                }
                                        if (_hasStandardMargin && !hasMarginal)
                                            using (var tmpConn = CreateConnection())
                                                using (
                                                    var cmd2 =
                                                        new SqlCommand(
                                                            @"SELECT StdMarg
                                                                                FROM foretag;",
                                                            tmpConn))
                                                    using (var reader2 = cmd2.ExecuteReader())
                                                        if (reader2.HasRows)
                                                            while (reader2.Read())
                                                                if (reader2["StdMarg"] != DBNull.Value)
                                                                    marginal = Convert.ToInt32(reader2["StdMarg"]);

                                        // Group rows have no Inpris branch. Their buy price is
                                        // always estimated from a sell price and the margin.
                                        decimal sellPrice;
                                        if (reader["Pris"] != DBNull.Value &&
                                            Convert.ToDecimal(reader["Pris"]) != 0)
                                        {
                                            sellPrice = Convert.ToDecimal(reader["Pris"]);
                                        }
                                        else
                                        {
                                            var totalAmount = Convert.ToDecimal(reader["NettoBelopp"]) +
                                                              Convert.ToDecimal(reader["MomsBelopp"]);
                                            var totalQty = Convert.ToDecimal(reader["Qty"]);
                                            var salesAmount = totalAmount*totalQty;
                                            var discount = (reader["Rabatt"] == DBNull.Value)
                                                ? 0
                                                : Convert.ToDecimal(reader["Rabatt"]);

                                            if (isNegative)
                                                discount = discount*-1;

                                            // Same derivation as for items. Netto 40, Moms 10, Qty
                                            // 3, Rabatt 0 gives (50*3)/3 = 50.
                                            sellPrice = (salesAmount + discount)/(totalQty == 0 ? 1 : totalQty);
                                        }

                                        var mva = GetVat(Convert.ToString(reader["Moms"]).Trim());
                                        var exMva = sellPrice/(mva == 0 ? 1 : mva);

                                        // For a GetVat return of 1.25, a sell price of 50 and a
                                        // marginal of 20: exMva 40, groupBuyPrice 40 - 8 = 32.
                                        var groupBuyPrice = exMva - (exMva*(marginal/100));

                                        var groupDepartment = new BRILEVIO.Models.SalesDepartment();

                                        // Unlike the item path, a null FKonto becomes "" here.
                                        groupDepartment.Account = (reader["FKonto"] == DBNull.Value)
                                            ? ""
                                            : Convert.ToString(reader["FKonto"]);
                                        groupDepartment.Discount = (reader["Rabatt"] == DBNull.Value)
                                            ? 0
                                            : Convert.ToDecimal(reader["Rabatt"]);
                                        groupDepartment.GruppId = Convert.ToInt32(reader["GruppID"]);
                                        groupDepartment.IncomeAccount = (reader["iKonto"] == DBNull.Value)
                                            ? ""
                                            : Convert.ToString(reader["iKonto"]);
                                        groupDepartment.Name = Convert.ToString(reader["Text"]).Trim();
                                        groupDepartment.SalesAccount = (reader["Konto"] == DBNull.Value)
                                            ? ""
                                            : Convert.ToString(reader["Konto"]);
                                        groupDepartment.SalesId = -1;
                                        groupDepartment.SpcsAccount = (reader["SPCSKonto"] == DBNull.Value)
                                            ? ""
                                            : Convert.ToString(reader["SPCSKonto"]);
                                        groupDepartment.Vat = GetVat(Convert.ToString(reader["Moms"]).Trim());
                                        groupDepartment.Vmb = string.CompareOrdinal(Convert.ToString(reader["VMB"]), "N") != 0;
                                        // Group departments carry no SalesItem, so consumers must
                                        // handle a null item.
                                        groupDepartment.SalesItem = null;
                                        // Replaced at the end of this block by the signed value.
                                        groupDepartment.BuyPrice = groupBuyPrice;

                                        var amount = Convert.ToDecimal(reader["NettoBelopp"]);
                                        var amountVat = Convert.ToDecimal(reader["MomsBelopp"]);
                                        var qty = Convert.ToDecimal(reader["Qty"]);

                                        // Same sign rule as for items: net and VAT are negated on
                                        // return rows, and Qty is negated when isNegative matches
                                        // a non-negative amount.
                                        if (isNegative)
                                        {
                                            groupDepartment.SalesNetAmount = amount*-1;
                                            groupDepartment.SalesVatAmount = amountVat*-1;
                                            if (amount < 0)
                                                groupDepartment.SalesQty = qty;
                                            else
                                                groupDepartment.SalesQty = qty*-1;
                                        }
                                        else
                                        {
                                            groupDepartment.SalesNetAmount = amount;
                                            groupDepartment.SalesVatAmount = amountVat;
                                            if (amount < 0)
                                                groupDepartment.SalesQty = qty*-1;
                                            else
                                                groupDepartment.SalesQty = qty;
                                        }

                                        // Applies the same sign condition as the Qty branches
                                        // above, so BuyPrice and SalesQty always end up with the
                                        // same sign.
                                        groupDepartment.BuyPrice = (isNegative ? amount >= 0 : amount < 0)
                                            ? groupBuyPrice*-1
                                            : groupBuyPrice;

                                        // Group lines count toward the payment total exactly like
                                        // item lines.
                                        receiptTotal = receiptTotal + groupDepartment.SalesNetAmount + groupDepartment.SalesVatAmount;

                                        sales.SalesDepartments.Add(groupDepartment);
                                    }
                                    else
                                    {
                                        errorLogger.LogError(
                                            $"GetReciept | Gruppförsäljning | GruppID is null  (Recieptnumber: {recieptNumber}, ItemID: {Convert.ToString(reader["Varukod"])})");
                                    }

                                    // Reached for both a recorded group row and a skipped one
                                    // without GruppID, so neither falls through to the gift card
                                    // check.
                                    continue;
                                }
                                catch (Exception ex)
                                {
                                    // Logs with the receipt number and Varukod, then rethrows.
                                    errorLogger.LogError(
                                        $"GetReciept | Gruppförsäljning (Recieptnumber: {recieptNumber}, ItemID: {Convert.ToString(reader["Varukod"])}", ex);

                                    throw;
                                }
                            }

                            // Gift card rows are any remaining Varukod that starts with "P".
                            // Anything else falls out of the loop body and adds nothing.
                            if (Convert.ToString(reader["varukod"]).StartsWith("P"))
                            {
                                try
                                {
                                    // The amount is encoded in the code itself. Trim('P') strips P
                                    // characters from both ends, so "P500" gives 500, parsed as a
                                    // decimal with the current culture. A non-numeric remainder
                                    // throws into the catch below.
                                    var giftCardAmount = Convert.ToDecimal(reader["varukod"].ToString().Trim('P'));
                                    // Qty affects only the sign of SalesQty. The net amount is the
                                    // parsed value, not the value multiplied by Qty.
                                    var qty = Convert.ToDecimal(reader["Qty"]);

                                    var giftCardDepartment = new BRILEVIO.Models.SalesDepartment();

                                    // GruppId comes from the row's own Varugrupp column, not from
                                    // the vargrupp join used by the other two kinds of row.
                                    giftCardDepartment.GruppId = Convert.ToInt32(reader["Varugrupp"]);
                                    giftCardDepartment.Name = "Presentkort";
                                    giftCardDepartment.SalesItem = null;
                                    // Gift card lines carry no VAT and, below, no buy price.
                                    giftCardDepartment.SalesVatAmount = 0;

                                    // Same sign pattern as the other kinds, but keyed on the
                                    // parsed amount. A return of "P500" with Qty 1 gives net -500
                                    // and qty -1.
                                    if (isNegative)
                                    {
                                        giftCardDepartment.SalesNetAmount = giftCardAmount*-1;
                                        if (giftCardAmount < 0)
                                            giftCardDepartment.SalesQty = qty;
                                        else
                                            giftCardDepartment.SalesQty = qty*-1;
                                    }
                                    else
                                    {
                                        giftCardDepartment.SalesNetAmount = giftCardAmount;
                                        if (giftCardAmount < 0)
                                            giftCardDepartment.SalesQty = qty*-1;
                                        else
                                            giftCardDepartment.SalesQty = qty;
                                    }

                                    giftCardDepartment.BuyPrice = 0;

                                    // Because VAT is zero, only the signed card amount is added to
                                    // the total.
                                    receiptTotal = receiptTotal + giftCardDepartment.SalesNetAmount + giftCardDepartment.SalesVatAmount;

                                    sales.SalesDepartments.Add(giftCardDepartment);

                                    continue;
                                }
                                catch (Exception ex)
                                {
                                    errorLogger.LogError(
                                        $"GetReciept | Presentkort (Recieptnumber: {recieptNumber}, ItemID: {Convert.ToString(reader["Varukod"])}", ex);

                                    // A failure here aborts the whole receipt after logging.
                                    throw;
                                }
                            }
                        }

                        // The main reader must be closed before the payment helper and the
                        // customer query run further commands on conn.
                        reader.Close();
                        cmd.Dispose();

                        try
                        {
                            // Receives the same connection, the receipt number read from the first
                            // row, and the signed total of all departments built above.
                            sales.Payments = PaymentDBHelper.GetPaymentTypesFromDatabase(conn, sales.ReceiptNumber, receiptTotal);
                        }
                        catch (Exception ex)
                        {
                            errorLogger.LogError(
                                $"GetReciept | Payments (Recieptnumber: {recieptNumber}", ex);

                            // A payment failure aborts the receipt even though every line was
                            // already read.
                            throw;
                        }

                        try
                        {
                            // Reuses cmd so the finally block disposes this command too if the
                            // lookup throws. TOP 1 limits the result to a single customer number.
                            cmd = new SqlCommand(
                                    @"select top 1 LopNrKund
                                                  from KundStat ks
                                                  left outer join VaruForsalj vf on vf.LopNr = ks.LopNrVF
                                                  left outer join VaruAterkop va on va.LopNr = ks.LopNrVA
                                                  where vf.ForsNr = @recieptnumber", conn);

                            // A new parameter object is needed because the earlier one belongs to
                            // the disposed command.
                            forsNrParam = new SqlParameter("recieptnumber", System.Data.SqlDbType.Int)
                            {
                                Value = recieptNumber
                            };

                            cmd.Parameters.Add(forsNrParam);

                            reader = cmd.ExecuteReader();

                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    // A null LopNrKund leaves customerId null, so no customer is
                                    // attached.
                                    customerId = reader["LopNrKund"] != DBNull.Value
                                        ? Convert.ToInt32(reader["LopNrKund"])
                                        : new int?();
                                }
                            }

                            // Closed before GetCustomer, which may issue its own queries.
                            reader.Close();
                            cmd.Dispose();

                            if (customerId.HasValue)
                            {
                                // The cast is required because GetCustomer is also reached through
                                // the interface.
                                sales.StoreCustomer = ((IZendeTra)this).GetCustomer(store, (int)customerId);
                            }
                        }
                        catch (Exception ex)
                        {
                            errorLogger.LogError(
                                $"GetReciept | Customer (Recieptnumber: {recieptNumber}, CustomerID: {customerId}", ex);

                            throw;
                        }

                        return sales;
                    }
                    // Reached only when the union query returned no rows.
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Outer handler for anything not caught above. The inner handlers rethrow into it,
                // so such failures are logged a second time here.
                errorLogger.LogError(
                    $"GetReciept | Customer (Recieptnumber: {recieptNumber}, CustomerID: {customerId}", ex);

                throw;
            }
            finally
            {
                // Covers exits by exception. On the normal path the reader and command were
                // already closed and disposed, and these calls repeat that.
                if (reader != null)
                    reader.Close();
                if (cmd != null)
                    cmd.Dispose();
            }
        }
    }
}
