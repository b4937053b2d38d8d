/*
 * Builds one parameterised SELECT over a store's receipt rows and maps each result row onto a
 * DetailedStatisticsSqlRow. The Fetch overloads and the two cashier-detail variants only differ in
 * the extra columns they add and in where the connection string comes from. All of them funnel
 * into Read, which binds the date range and store ids as parameters. Read then fills row
 * properties by matching each column name to a property name.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;

namespace BRILEVIO.Models.SQL
{
    /// <summary>
    /// Receipt-level sales rows (forsaljning with its forsaljningvarugrupper) of the given stores
    /// between two till dates, both days included, read with plain SQL over a connection string
    /// (the EConnectionString app setting unless one is given).
    /// </summary>
    public static class DetailedStatisticsSQL
    {
        /// <summary>
        /// Column aliases must equal DetailedStatisticsSqlRow property names, because Read finds
        /// each property by its column name. C2 multiplies by ABS(antal), so a returned row with
        /// antal -2 and inpris 10 still gives C2 20, and a missing inpris counts as 0.
        /// </summary>
        private const string Select =
            "SELECT f.butiksid, b.regionid, f.kvittonr, f.terminalid, f.sign, f.kassadatum, " +
            "fv.nettobelopp, fv.antal, fv.rabatt, ISNULL(fv.inpris, 0) * ABS(fv.antal) AS C2";

        /// <summary>
        /// {0} receives the parameter list that Read builds. The ORDER BY keeps each receipt's rows
        /// together, in row-id order.
        /// </summary>
        private const string From =
            " FROM forsaljning f" +
            " INNER JOIN forsaljningvarugrupper fv ON fv.forsaljningid = f.id" +
            " INNER JOIN butikregister b ON b.id = f.butiksid" +
            " WHERE f.kassadatum >= @from AND f.kassadatum < @to AND f.butiksid IN ({0})" +
            " ORDER BY f.kvittonr, fv.id";

        public static List<DetailedStatisticsSqlRow> Fetch(string from, string to, IEnumerable<string> storeIds)
        {
            // int.Parse throws a FormatException if any id is not a whole number.
            return Fetch(from, to, storeIds.Select(int.Parse).ToArray());
        }

        public static List<DetailedStatisticsSqlRow> Fetch(string from, string to, int[] storeIds)
        {
            return Read(Select, from, to, storeIds, ConfigurationManager.AppSettings["EConnectionString"]);
        }

        /// <summary>
        /// As Fetch, with the receipt's print count (head office keeps none: 0).
        /// </summary>
        public static List<DetailedStatisticsSqlRow> FetchCashierDetailsHK(string from, string to, int[] storeIds, string token, string connectionString)
        {
            return Read(Select + ", 0 AS printCounter", from, to, storeIds, connectionString);
        }

        /// <summary>
        /// As Fetch, per sold item: its price with VAT, its buy price, its id and whether it was
        /// returned (avitemkod 1). Head office keeps no colour or size (blocket, delblock).
        /// </summary>
        public static List<DetailedStatisticsSqlRow> FetchCashierDetailsRentato(string from, string to, int[] storeIds, string token, string connectionString)
        {
            return Read(Select + ", fv.nettobelopp + fv.momsbelopp AS pris, ISNULL(fv.inpris, 0) * ABS(fv.antal) AS C2NettoRabattExVat, " +
                "fv.artikelid AS artId, NULL AS blocket, NULL AS delblock, CASE WHEN fv.antal < 0 THEN 1 ELSE 0 END AS avitemkod",
                from, to, storeIds, connectionString);
        }

        private static List<DetailedStatisticsSqlRow> Read(string select, string from, string to, int[] storeIds, string connectionString)
        {
            var rows = new List<DetailedStatisticsSqlRow>();
            // With no stores, the method returns an empty list without opening a connection, since
            // "IN ()" would be invalid SQL.
            if (storeIds.Length == 0)
            {
                return rows;
            }

            using (var connection = new SqlConnection(connectionString))
            using (var command = connection.CreateCommand())
            {
                // For storeIds [4, 9] this yields "IN (@store0, @store1)". The ids travel as
                // parameters, never as SQL text.
                command.CommandText = select + string.Format(From, string.Join(", ", storeIds.Select((id, i) => "@store" + i)));
                command.Parameters.AddWithValue("@from", DateTime.Parse(from, CultureInfo.InvariantCulture).Date);
                // The end date is moved to midnight of the following day and compared with "<". A
                // "to" of day D at 15:30 therefore still includes every sale made late on day D.
                command.Parameters.AddWithValue("@to", DateTime.Parse(to, CultureInfo.InvariantCulture).Date.AddDays(1));
                for (int i = 0; i < storeIds.Length; i++)
                {
                    command.Parameters.AddWithValue("@store" + i, storeIds[i]);
                }

                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    var properties = typeof(DetailedStatisticsSqlRow).GetProperties();
                    while (reader.Read())
                    {
                        var row = new DetailedStatisticsSqlRow();
                        for (int c = 0; c < reader.FieldCount; c++)
                        {
                            // Matching is case-sensitive, and First throws
                            // InvalidOperationException if a column has no property of the same
                            // name.
                            var property = properties.First(p => p.Name == reader.GetName(c));
                            // A NULL column leaves the property at its default, such as 0 for
                            // numbers and null for strings like blocket.
                            if (!reader.IsDBNull(c))
                            {
                                // Convert.ChangeType turns the database value into the property's
                                // type using the invariant culture. For example, the integer from
                                // avitemkod's CASE is stored as an int.
                                property.SetValue(row, Convert.ChangeType(reader.GetValue(c), property.PropertyType, CultureInfo.InvariantCulture));
                            }
                        }
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }
    }
}
