/*
 * Loads store items from the database by item code and turns each joined row into a StoreItem with
 * its price, description, unit, stock at the store's default storage spot and delivery history.
 * GetItems runs one item query per requested id on one connection. For each row it opens further
 * connections for the exchange-rate lookup and the LagerHistorik rows. GetItem wraps a single id
 * and forwards to GetItems, while the obsolete GetItemByItemId repeats the same mapping for one id
 * and logs any failure before rethrowing. GetItems and GetItemByItemId both need the store's
 * region to have a storage spot marked IsDefault, and throw otherwise.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;

using BRILEVIO.Models;
using BRILEVIO;

namespace ZendeTra
{
    public sealed partial class ZendeTra : IZendeTra
    {
        /// <summary>
        /// Returns one StoreItem per joined row for each id, in the order of itemIds. An id with no
        /// row adds nothing, a repeated id adds its rows again, and an empty sequence gives an
        /// empty list. Because this is an explicit interface implementation, calls to other
        /// interface members below go through ((IZendeTra)this).
        /// </summary>
        List<StoreItem> IZendeTra.GetItems(Store store, IEnumerable<int> itemIds)
        {
            // If several spots are marked IsDefault, the first one wins. It becomes the
            // StorageSpot of every stock amount built below, so it is resolved once before any
            // database work.
            var defaultStorageSpot = store.Region.StorageSpots.Where(sp => sp.IsDefault).FirstOrDefault();
            // A missing default spot is logged and thrown as a plain Exception before any
            // connection is created, so callers never get a partial list.
            if (defaultStorageSpot == null)
            {
                var errMsg = String.Format("GetItems(Store, ItemIds) | No Standard Storage Spot found");
                errorLogger.LogError(errMsg);
                throw new Exception(errMsg);
            }

            // This connection serves only the per-id item query. The rate and delivery lookups
            // below open their own connections, so they need not share this one while its reader
            // is still reading.
            using (SqlConnection connection = CreateConnection())
            {
                // Collects items across all ids and is returned only after every id has been read.
                var items = new List<StoreItem>();
                foreach (var itemId in itemIds)
                {

                    //***********COMMAND

                    var sql = @"SELECT k.*, ke.*, l.valuta
                        from konfektyr k
                        left outer join KonfektyrExtra ke on k.varukod = ke.varukod
                        left outer join Levreg l on k.LevID = l.LopNr
                        where k.Varukod = @Varukod";

                    // A new command is built for each id. The left outer joins keep an item even
                    // without KonfektyrExtra or Levreg rows, in which case their columns, Valuta
                    // among them, come back as DBNull. If a join matches several rows, the item
                    // appears once per row.
                    var command = new SqlCommand(sql, connection);


                    //***********PARAMS

                    SqlParameter pvarukod = new SqlParameter("Varukod", SqlDbType.Char);
                    // The id travels as a parameter value rather than being spliced into the SQL
                    // text.
                    pvarukod.Value = itemId;
                    command.Parameters.Add(pvarukod);

                    //**********END

                    using (var reader = command.ExecuteReader())
                    {
                        // When HasRows is false the id matched nothing, and no item is added for
                        // it.
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // Id and ItemId both come from varukod. Text columns are trimmed,
                                // except Streckkod, which is kept as read. Null Frifalt columns
                                // become empty strings, and Extra12 is always empty. Deleted is
                                // true only when MomsKod is present and equals -1. A null LevID is
                                // passed to GetSupplierByID as -1, and department and supplier are
                                // fetched again for every row.
                                var item = new StoreItem()
                                {
                                    Id = Convert.ToInt32(reader["varukod"]),
                                    ItemNumber = Convert.ToString(reader["ArtikelNr"]).Trim(),
                                    Barcode = Convert.ToString(reader["Streckkod"]),
                                    CatalogNumber = Convert.ToString(reader["KatalogNr"]).Trim(),
                                    Deleted = reader["MomsKod"] != DBNull.Value && Convert.ToInt32(reader["MomsKod"]) == -1,
                                    Extra1 = reader["Frifalt1"] == DBNull.Value ? "" : Convert.ToString(reader["Frifalt1"]).Trim(),
                                    Extra2 = reader["Frifalt2"] == DBNull.Value ? "" : Convert.ToString(reader["Frifalt2"]).Trim(),
                                    Extra3 = reader["Frifalt3"] == DBNull.Value ? "" : Convert.ToString(reader["Frifalt3"]).Trim(),
                                    Extra4 = reader["Frifalt4"] == DBNull.Value ? "" : Convert.ToString(reader["Frifalt4"]).Trim(),
                                    Extra5 = reader["Frifalt5"] == DBNull.Value ? "" : Convert.ToString(reader["Frifalt5"]).Trim(),
                                    Extra6 = reader["Frifalt6"] == DBNull.Value ? "" : Convert.ToString(reader["Frifalt6"]).Trim(),
                                    Extra7 = reader["Frifalt7"] == DBNull.Value ? "" : Convert.ToString(reader["Frifalt7"]).Trim(),
                                    Extra8 = reader["Frifalt8"] == DBNull.Value ? "" : Convert.ToString(reader["Frifalt8"]).Trim(),
                                    Extra9 = reader["Frifalt9"] == DBNull.Value ? "" : Convert.ToString(reader["Frifalt9"]).Trim(),
                                    Extra10 = reader["Frifalt10"] == DBNull.Value ? "" : Convert.ToString(reader["Frifalt10"]).Trim(),
                                    Extra11 = reader["Frifalt11"] == DBNull.Value ? "" : Convert.ToString(reader["Frifalt11"]).Trim(),
                                    Extra12 = "",
                                    ItemId = Convert.ToInt32(reader["Varukod"]),
                                    StoreDepartment = ((IZendeTra)this).GetDepartment(Convert.ToInt32(reader["Varugrupp"]), store),
                                    Supplier = ((IZendeTra)this).GetSupplierByID(store, reader["LevID"] == DBNull.Value ? -1 : Convert.ToInt32(reader["LevID"]))
                                };

                                item.StoreItemPrices = new List<StoreItemPrice>();

                                // The buy price starts from InPris, or 0 when null. Currency
                                // conversion and then the discount are applied to it, in that
                                // order, before it is stored.
                                Decimal buyprice = reader["InPris"] ==DBNull.Value ? 0 : Convert.ToDecimal(reader["Inpris"]);
                                // A missing Levreg row or a null Valuta gives an empty currency,
                                // which skips conversion.
                                string supplierCurrency = reader["Valuta"] == DBNull.Value ? "" : Convert.ToString(reader["Valuta"]);

                                // Conversion runs only when the supplier currency is non-empty and
                                // differs from _currency, ignoring case and surrounding spaces, so
                                // " eur" and "EUR" count as the same.
                                if (supplierCurrency != "" && supplierCurrency.Trim().ToLower() != _currency.Trim().ToLower())
                                {
                                    // The batch returns two result sets: first the rates whose
                                    // DatumFrom to DatumTom range covers the current time, then
                                    // the single rate with the latest DatumTom as a fallback.
                                    using (var con = CreateConnection())
                                    using (var com = new SqlCommand(@"select KURS
                                                                    from Valuta
                                                                    where DatumFrom <= @date
                                                                    and DatumTom >= @date
                                                                    and Valuta = @currency;

                                                                    select top 1 KURS
                                                                    from Valuta
                                                                    where Valuta = @currency
                                                                    order by DatumTom desc", con))
                                    {
                                        com.Parameters.Add(new SqlParameter("date", SqlDbType.Char) {Value = DateTime.Now});
                                        com.Parameters.Add(new SqlParameter("currency", SqlDbType.Char) { Value = supplierCurrency });
                                        using (var rd = com.ExecuteReader())
                                        {
                                            // If the first result set has rows, the buy price is
                                            // divided by each of them in turn. Only when it is
                                            // empty does NextResult move on to the fallback row. A
                                            // null or zero KURS divides by 1 and leaves the price
                                            // as is. For example, InPris 100 with one current rate
                                            // of 10 gives 10, and two overlapping current rows of
                                            // 10 and 2 give 100 / 10 / 2 = 5.
                                            if (rd.HasRows)
                                                while (rd.Read())
                                                    buyprice /= rd["KURS"] == DBNull.Value
                                                                   ? 1
                                                                   : Convert.ToDecimal(rd["KURS"]) == 0 ? 1 : Convert.ToDecimal(rd["KURS"]);
                                            else if (rd.NextResult() && rd.HasRows)
                                                while (rd.Read())
                                                    buyprice /= rd["KURS"] == DBNull.Value
                                                                   ? 1
                                                                   : Convert.ToDecimal(rd["KURS"]) == 0 ? 1 : Convert.ToDecimal(rd["KURS"]);
                                        }
                                    }
                                }

                                // Lev is read as text and parsed as a percentage with
                                // _swedishCultureInfo, so that culture's decimal and group
                                // separators decide how it is read. NumberStyles.Any also accepts
                                // signs, currency symbols and surrounding spaces.
                                string discount = reader["Lev"] == DBNull.Value ? "" : Convert.ToString(reader["Lev"]);
                                Decimal discountValue;
                                // If parsing fails, as it does for an empty or null Lev, the price
                                // stays undiscounted.
                                if (Decimal.TryParse(discount, NumberStyles.Any, _swedishCultureInfo, out discountValue))
                                {
                                    // For example, a converted buy price of 80 with Lev "25" gives
                                    // 80 × (1 − 0.25) = 60. A negative percentage raises the price
                                    // instead.
                                    buyprice *= (1 - (discountValue / 100));
                                }

                                // Each item gets exactly one price, tied to the store's country.
                                // Sellprice is pris, or 0 when null, and is neither converted nor
                                // discounted.
                                var storeItemPrice = new StoreItemPrice()
                                {
                                    Id = -1,
                                    BuyPrice = buyprice,
                                    LandId = store.Region.Country.Id,
                                    Sellprice = reader["pris"] == DBNull.Value ? Convert.ToDecimal(0) : Convert.ToDecimal(reader["pris"])
                                };
                                item.StoreItemPrices.Add(storeItemPrice);

                                // Each item gets one description, for the store's country, taken
                                // from the trimmed VaruBeskrivning.
                                item.StoreItemDescriptions = new List<StoreItemDescription>();
                                var storeItemDescription = new StoreItemDescription()
                                {
                                    Description = Convert.ToString(reader["VaruBeskrivning"]).Trim(),
                                    Id = -1,
                                    LandId = store.Region.Country.Id
                                };
                                item.StoreItemDescriptions.Add(storeItemDescription);

                                // A null Enhet is passed to CheckUnit as an empty string, so
                                // CheckUnit always receives text.
                                if (reader["Enhet"] == DBNull.Value)
                                {
                                    item.Unit = CheckUnit("");
                                }
                                else
                                {
                                    item.Unit = CheckUnit(Convert.ToString(reader["Enhet"]));
                                }
                                // Each item gets one stock entry: lagersaldo, or 0 when null,
                                // placed at the default storage spot found at the start.
                                item.StoreItemStorageAmounts = new List<StoreItemStorageAmount>();
                                var storeItemStorageAmount = new StoreItemStorageAmount()
                                {
                                    Amount = reader["lagersaldo"] == DBNull.Value ? 0 : Convert.ToDecimal(reader["lagersaldo"]),
                                    Id = -1,
                                };
                                storeItemStorageAmount.StorageSpot = defaultStorageSpot;
                                item.StoreItemStorageAmounts.Add(storeItemStorageAmount);

                                // Delivery history is read per item over its own connection, keyed
                                // on the ItemId just read from the row rather than on the
                                // requested id.
                                using (SqlConnection deliveryConnection = CreateConnection())
                                {
                                    SqlCommand deliveryCommand = new SqlCommand(@"select *
                                                        from LagerHistorik
                                                        where varukod = @varukod", deliveryConnection);
                                    // AddWithValue infers the parameter type from the int value.
                                    deliveryCommand.Parameters.AddWithValue("@varukod", item.ItemId);

                                    using (SqlDataReader deliveryReader = deliveryCommand.ExecuteReader())
                                    {
                                        // When the item has no LagerHistorik rows, this method
                                        // leaves Deliveries unassigned.
                                        if (deliveryReader.HasRows)
                                        {
                                            var storeItemDeliveries = new List<StoreItemDelivery>();
                                            while (deliveryReader.Read())
                                            {
                                                // Each history row becomes one delivery. LopNr goes
                                                // to WellaVexId (-1 when null), Antal and InPris
                                                // default to 0, and Sign and the Extra columns are
                                                // trimmed, with nulls becoming empty strings.
                                                var storeItemDelivery = new StoreItemDelivery()
                                                {
                                                    Id = -1,
                                                    WellaVexId = deliveryReader["LopNr"] == DBNull.Value ? -1 : Convert.ToInt32(deliveryReader["LopNr"]),
                                                    Amount = deliveryReader["Antal"] == DBNull.Value ? 0 : Convert.ToInt32(deliveryReader["Antal"]),
                                                    BuyPrice = deliveryReader["InPris"] == DBNull.Value ? 0 : Convert.ToDecimal(deliveryReader["InPris"]),
                                                    Clerk = deliveryReader["Sign"] == DBNull.Value ? "" : Convert.ToString(deliveryReader["Sign"]).Trim(),
                                                    Extra1 =
                                                        deliveryReader["Extra1"] == DBNull.Value
                                                            ? ""
                                                            : Convert.ToString(deliveryReader["Extra1"]).Trim(),
                                                    Extra2 =
                                                        deliveryReader["Extra2"] == DBNull.Value
                                                            ? ""
                                                            : Convert.ToString(deliveryReader["Extra2"]).Trim(),
                                                    Extra3 =
                                                        deliveryReader["Extra3"] == DBNull.Value
                                                            ? ""
                                                            : Convert.ToString(deliveryReader["Extra3"]).Trim()
                                                };
                                                DateTime parseDate;
                                                // Datum is turned into text and must match
                                                // yyyy-MM-dd exactly. A null value, or any other
                                                // form such as one with a time part or a
                                                // single-digit month, falls back to the fixed date
                                                // set below.
                                                if (!DateTime.TryParseExact(Convert.ToString(deliveryReader["Datum"]), "yyyy-MM-dd", CultureInfo.InvariantCulture,
                                                   DateTimeStyles.AdjustToUniversal, out parseDate))
                                                {
                                                    parseDate = new DateTime(2000, 1, 1);
                                                }
                                                storeItemDelivery.Date = parseDate;
                                                storeItemDeliveries.Add(storeItemDelivery);
                                            }
                                            // The list is attached only after every history row
                                            // has been read.
                                            item.Deliveries = storeItemDeliveries;
                                        }
                                    }
                                }
                                // The item is added only once its price, description, unit, stock
                                // and deliveries are all filled in.
                                items.Add(item);
                            }
                        }
                    }
                }

                // Returning inside the using block disposes the item connection once the list is
                // complete.
                return items;
            }
        }

        /// <summary>
        /// Wraps the single id in a one-element list, so the result can still hold zero, one or
        /// several items, exactly as from GetItems, and the default-spot check applies the same
        /// way.
        /// </summary>
        List<StoreItem> IZendeTra.GetItem(Store store, int itemId)
        {
            return ((IZendeTra)this).GetItems(store, new List<Int32>() { itemId });
        }

        /// <summary>
        /// Builds the same StoreItem graph as GetItems for a single id, but with its own copy of
        /// the mapping, so a mapping change made in one place must be repeated in the other to keep
        /// the two alike. It also logs any exception thrown inside the try before rethrowing it.
        /// </summary>
        [Obsolete("Use GetItem instead")]
        List<StoreItem> IZendeTra.GetItemByItemId(Store store, int itemId)
        {
            // Declared outside the try so the finally block can reach them.
            SqlCommand command = null;
            SqlDataReader reader = null;
            var items = new List<StoreItem>();
            // Follows the same default-spot rule as GetItems. This check sits outside the try, so
            // its exception is logged here once and not again by the catch block.
            var defaultStorageSpot = store.Region.StorageSpots.Where(sp => sp.IsDefault).FirstOrDefault();
            if (defaultStorageSpot == null)
            {
                var errMsg = String.Format("GetItems(Store) | No Standard Storage Spot found");
                errorLogger.LogError(errMsg);
                throw new Exception(errMsg);
            }
            try
            {
                using (SqlConnection connection = CreateConnection())
                {
                    //***********COMMAND
                    command = new SqlCommand("SELECT k.*, ke.*, l.Valuta \r\n                                        FROM konfektyr k \r\n                                        LEFT OUTER JOIN KonfektyrExtra ke\r\n\t                                        ON k.varukod = ke.varukod\r\n                                        LEFT OUTER JOIN Levreg l\r\n                                            ON k.LevID = l.LopNr\r\n                                        where k.varukod = @varukod", connection);

                    //***********PARAMS
                    SqlParameter pvarukod = new SqlParameter("varukod", SqlDbType.Char);
                    // The id is sent as a parameter value, as in GetItems.
                    pvarukod.Value = itemId;
                    command.Parameters.Add(pvarukod);

                    //**********END
                    using (reader = command.ExecuteReader())
                    {
                        // An id with no row returns an empty list.
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // StoreItemPrices is created in the initializer here, ready for
                                // the single price added below. The other fields follow the same
                                // null and trimming rules as in GetItems.
                                var item = new StoreItem()
                                {
                                    Id = Convert.ToInt32(reader["varukod"]),
                                    ItemNumber = Convert.ToString(reader["ArtikelNr"]).Trim(),
                                    Barcode = Convert.ToString(reader["Streckkod"]),
                                    CatalogNumber = Convert.ToString(reader["KatalogNr"]).Trim(),
                                    Deleted = reader["MomsKod"] != DBNull.Value && Convert.ToInt32(reader["MomsKod"]) == -1,
                                    Extra1 = reader["Frifalt1"] == DBNull.Value ? "" : Convert.ToString(reader["Frifalt1"]).Trim(),
                                    Extra2 = reader["Frifalt2"] == DBNull.Value ? "" : Convert.ToString(reader["Frifalt2"]).Trim(),
                                    Extra3 = reader["Frifalt3"] == DBNull.Value ? "" : Convert.ToString(reader["Frifalt3"]).Trim(),
                                    Extra4 = reader["Frifalt4"] == DBNull.Value ? "" : Convert.ToString(reader["Frifalt4"]).Trim(),
                                    Extra5 = reader["Frifalt5"] == DBNull.Value ? "" : Convert.ToString(reader["Frifalt5"]).Trim(),
                                    Extra6 = reader["Frifalt6"] == DBNull.Value ? "" : Convert.ToString(reader["Frifalt6"]).Trim(),
                                    Extra7 = reader["Frifalt7"] == DBNull.Value ? "" : Convert.ToString(reader["Frifalt7"]).Trim(),
                                    Extra8 = reader["Frifalt8"] == DBNull.Value ? "" : Convert.ToString(reader["Frifalt8"]).Trim(),
                                    Extra9 = reader["Frifalt9"] == DBNull.Value ? "" : Convert.ToString(reader["Frifalt9"]).Trim(),
                                    Extra10 = reader["Frifalt10"] == DBNull.Value ? "" : Convert.ToString(reader["Frifalt10"]).Trim(),
                                    Extra11 = reader["Frifalt11"] == DBNull.Value ? "" : Convert.ToString(reader["Frifalt11"]).Trim(),
                                    Extra12 = "",
                                    ItemId = Convert.ToInt32(reader["Varukod"]),
                                    StoreDepartment = ((IZendeTra)this).GetDepartment(Convert.ToInt32(reader["Varugrupp"]), store),
                                    Supplier = ((IZendeTra)this).GetSupplierByID(store, reader["LevID"] == DBNull.Value ? -1 : Convert.ToInt32(reader["LevID"])),
                                    StoreItemPrices = new List<StoreItemPrice>(),

                                };
                                // The steps run in the same order as in GetItems: InPris, then
                                // currency conversion, then discount.
                                Decimal buyprice = reader["InPris"] == DBNull.Value ? 0 : Convert.ToDecimal(reader["Inpris"]);
                                string supplierCurrency = reader["Valuta"] == DBNull.Value ? "" : Convert.ToString(reader["Valuta"]);

                                // Uses the same case- and space-insensitive comparison against
                                // _currency. An empty Valuta skips conversion.
                                if (supplierCurrency != "" && supplierCurrency.Trim().ToLower() != _currency.Trim().ToLower())
                                {
                                    using (var con = CreateConnection())
                                    using (var com = new SqlCommand(@"select KURS
                                                                    from Valuta
                                                                    where DatumFrom <= @date
                                                                    and DatumTom >= @date
                                                                    and Valuta = @currency;

                                                                    select top 1 KURS
                                                                    from Valuta
                                                                    where Valuta = @currency
                                                                    order by DatumTom desc", con))
                                    {
                                        com.Parameters.Add(new SqlParameter("date", SqlDbType.Char) { Value = DateTime.Now});
                                        com.Parameters.Add(new SqlParameter("currency", SqlDbType.Char) { Value = supplierCurrency });
                                        using (var rd = com.ExecuteReader())
                                        {
                                            // Uses the same division rule as GetItems. Every
                                            // current rate divides the price, the rate with the
                                            // latest DatumTom is used only when no current rate
                                            // exists, and a null or zero rate counts as 1.
                                            if (rd.HasRows)
                                                while (rd.Read())
                                                    buyprice /= rd["KURS"] == DBNull.Value
                                                                   ? 1
                                                                   : Convert.ToDecimal(rd["KURS"]) == 0 ? 1 : Convert.ToDecimal(rd["KURS"]);
                                            else if (rd.NextResult() && rd.HasRows)
                                                while (rd.Read())
                                                    buyprice /= rd["KURS"] == DBNull.Value
                                                                   ? 1
                                                                   : Convert.ToDecimal(rd["KURS"]) == 0 ? 1 : Convert.ToDecimal(rd["KURS"]);
                                        }
                                    }
                                }
                               
                                var discount = reader["Lev"] == DBNull.Value ? "" : Convert.ToString(reader["Lev"]);
                                decimal discountValue;
                                // Parsing with _swedishCultureInfo and NumberStyles.Any works as
                                // in GetItems, and a failed parse leaves the price undiscounted.
                                if (decimal.TryParse(discount, NumberStyles.Any, _swedishCultureInfo, out discountValue))
                                {
                                    buyprice *= (1 - (discountValue / 100));
                                }

                                // There is one price per item for the store's country, with the
                                // sell price taken unconverted from pris.
                                var storeItemPrice = new StoreItemPrice()
                                {
                                    Id = -1,
                                    BuyPrice = buyprice ,
                                    LandId = store.Region.Country.Id,
                                    Sellprice = reader["pris"] == DBNull.Value ? Convert.ToDecimal(0) : Convert.ToDecimal(reader["pris"])
                                };
                                item.StoreItemPrices.Add(storeItemPrice);

                                item.StoreItemDescriptions = new List<StoreItemDescription>();

                                var storeItemDescription = new StoreItemDescription()
                                {
                                    Description = Convert.ToString(reader["VaruBeskrivning"]).Trim(),
                                    Id = -1,
                                    LandId = store.Region.Country.Id
                                };
                                item.StoreItemDescriptions.Add(storeItemDescription);

                                // A null Enhet again reaches CheckUnit as an empty string.
                                if (reader["Enhet"] == DBNull.Value)
                                {
                                    item.Unit = CheckUnit("");
                                }
                                else
                                {
                                    item.Unit = CheckUnit(Convert.ToString(reader["Enhet"]));
                                }
                                item.StoreItemStorageAmounts = new List<StoreItemStorageAmount>();
                                // Stock is lagersaldo, or 0 when null, placed at the default
                                // storage spot.
                                var storeItemStorageAmount = new StoreItemStorageAmount()
                                {
                                    Amount = reader["lagersaldo"] == DBNull.Value ? 0 : Convert.ToDecimal(reader["lagersaldo"]),
                                    Id = -1,
                                };
                                storeItemStorageAmount.StorageSpot = defaultStorageSpot;
                                item.StoreItemStorageAmounts.Add(storeItemStorageAmount);

                                // A separate connection reads the LagerHistorik rows, keyed on the
                                // ItemId read from the row.
                                using (SqlConnection deliveryConnection = CreateConnection())
                                {
                                    var deliveryCommand = new SqlCommand(@"select *
                                                        from LagerHistorik
                                                        where varukod = @varukod", deliveryConnection);
                                    deliveryCommand.Parameters.AddWithValue("@varukod", item.ItemId);

                                    using (var deliveryReader = deliveryCommand.ExecuteReader())
                                    {
                                        // With no history rows, Deliveries is left unassigned.
                                        if (deliveryReader.HasRows)
                                        {
                                            var storeItemDeliveries = new List<StoreItemDelivery>();
                                            while (deliveryReader.Read())
                                            {
                                                var storeItemDelivery = new StoreItemDelivery()
                                                {
                                                    Id = -1,
                                                    WellaVexId = deliveryReader["LopNr"] == DBNull.Value ? -1 : Convert.ToInt32(deliveryReader["LopNr"]),
                                                    Amount = deliveryReader["Antal"] == DBNull.Value ? 0 : Convert.ToInt32(deliveryReader["Antal"]),
                                                    BuyPrice = deliveryReader["InPris"] == DBNull.Value ? 0 : Convert.ToDecimal(deliveryReader["InPris"]),
                                                    Clerk = deliveryReader["Sign"] == DBNull.Value ? "" : Convert.ToString(deliveryReader["Sign"]).Trim(),
                                                    Extra1 =
                                                        deliveryReader["Extra1"] == DBNull.Value
                                                            ? ""
                                                            : Convert.ToString(deliveryReader["Extra1"]).Trim(),
                                                    Extra2 =
                                                        deliveryReader["Extra2"] == DBNull.Value
                                                            ? ""
                                                            : Convert.ToString(deliveryReader["Extra2"]).Trim(),
                                                    Extra3 =
                                                        deliveryReader["Extra3"] == DBNull.Value
                                                            ? ""
                                                            : Convert.ToString(deliveryReader["Extra3"]).Trim()
                                                };
                                                DateTime parseDate;
                                                // A Datum that does not match yyyy-MM-dd exactly,
                                                // including a null one, falls back to the fixed date
                                                // below.
                                                if (!DateTime.TryParseExact(Convert.ToString(deliveryReader["Datum"]), "yyyy-MM-dd", CultureInfo.InvariantCulture,
                                                   DateTimeStyles.AdjustToUniversal, out parseDate))
                                                {
                                                    parseDate = new DateTime(2000, 1, 1);
                                                }
                                                storeItemDelivery.Date = parseDate;
                                                storeItemDeliveries.Add(storeItemDelivery);
                                            }
                                            item.Deliveries = storeItemDeliveries;
                                        }
                                    }
                                }
                                items.Add(item);
                            }
                        }
                    }
                }
                // Returning from inside the try still runs the finally block.
                return items;
            }
            catch (Exception ex)
            {
                // Every exception from the query and mapping is logged, then rethrown with throw;
                // so the caller sees the original exception and stack trace.
                errorLogger.LogError(ex);
                throw;
            }
            finally
            {
                // Runs on both success and failure. Reader and command are still null if the
                // failure came before they were assigned, and the connection itself is disposed by
                // its own using block.
                if (reader != null)
                    reader.Close();
                if (command != null)
                    command.Dispose();
            }
        }
    }
}
