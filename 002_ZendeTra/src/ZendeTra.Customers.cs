/*
 * Reads store customers from the SQL database, either one customer by its LopNr key or all
 * customers with a change record at or after a given time. Each method opens a connection from
 * CreateConnection and runs a parameterized query that joins the customer register to payment
 * terms, delivery method, delivery terms and category. It then passes the reader and the
 * _hasFaktInkM flag to StoreCustomerDBHelper, which builds the objects. A SqlException is logged
 * through errorLogger and rethrown, so callers still see the failure.
 */
using BRILEVIO;
using BRILEVIO.Controllers;
using BRILEVIO.Models;
using ZendeTra.HelpClasses;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace ZendeTra
{
    public sealed partial class ZendeTra : IZendeTra
    {
        /// <summary>
        /// Hämtar info om aktuell kund
        /// </summary>
        /// <param name="store">Butiksobjekt</param>
        /// <param name="customerID">Kundens kundnummer</param>
        /// <returns>Info om aktuell kund</returns>
        StoreCustomer IZendeTra.GetCustomer(Store store, int customerID)
        {
            StoreCustomer theCustomer;

            try
            {
                using (var conn = CreateConnection())
                {
                    // Left outer joins keep the customer row even when a payment, delivery or
                    // category reference matches nothing. The prefixed aliases keep the Kod and
                    // Benamning columns of each joined table apart in the reader.
                    using (var cmd = new SqlCommand("select k.*, bv.Kod as bvKod, bv.Benamning as bvBenamning," +
                        " bv.Dagar as bvDagar, ls.Kod as lsKod, ls.Benamning as lsBenamning, lv.Kod as lvKod," +
                        " lv.Benamning as lvBenamning, kk.* from Kundregister k left outer join BetVillkor bv" +
                        " on k.BetVLopNr = bv.LopNr left outer join LevSatt ls on k.LevSLopNr = ls.LopNr" +
                        " left outer join LevVillkor lv on k.LevVLopNr = lv.LopNr left outer join KundKategori kk" +
                        " on k.KategoriLopNr = kk.LopNr where k.LopNr = @kundID", conn))
                    {

                        // Binds the customer number to @kundID as an Int, so the value never
                        // becomes part of the SQL text.
                        var inParameter = new SqlParameter("kundID", System.Data.SqlDbType.Int)
                        { Value = customerID };
                        cmd.Parameters.Add(inParameter);

                        using (var reader = cmd.ExecuteReader())
                        {
                            // The reader is disposed when this block ends, so the helper must read
                            // everything it needs before returning.
                            theCustomer = StoreCustomerDBHelper.GetCustomerFromReader(store, reader, _hasFaktInkM);
                        }
                    }

                }
            }
            catch (SqlException ex)
            {
                errorLogger.LogError(ex);
                // A bare throw keeps the original stack trace, and no customer is returned on a
                // database error.
                throw;
            }

            return theCustomer;
        }

        /// <summary>
        /// Metod för att hämta ändrade kunder
        /// </summary>
        /// <param name="latestUpdate">Datum för senaste uppdatering</param>
        /// <param name="store">Store-objekt</param>
        /// <returns>En lista med nya och ändrade StoreCustomer-objekt</returns>
        List<StoreCustomer> IZendeTra.GetLatestChangedCustomers(DateTime latestUpdate, Store store)
        {
            List<StoreCustomer> lista;

            try
            {
                using (var conn = CreateConnection())
                {
                    // Because the WHERE clause tests ka.datum_andrad, customers with no change
                    // record drop out, as with an inner join. A customer with several qualifying
                    // change records yields one row per record.
                    using (var cmd = new SqlCommand("select k.*, bv.Kod as bvKod, bv.Benamning as" +
                        " bvBenamning, bv.Dagar as bvDagar, ls.Kod as lsKod, ls.Benamning as lsBenamning," +
                        " lv.Kod as lvKod, lv.Benamning as lvBenamning, kk.*, ka.* from Kundregister k left" +
                        " outer join BetVillkor bv on k.BetVLopNr = bv.LopNr left outer join LevSatt ls" +
                        " on k.LevSLopNr = ls.LopNr left outer join LevVillkor lv on k.LevVLopNr = lv.LopNr" +
                        " left outer join KundKategori kk on k.KategoriLopNr = kk.LopNr left outer join" +
                        " kundregister_andrad ka on k.lopnr = ka.lopnrkund where ka.datum_andrad >=" +
                        " @senasteUppdatering", conn))
                    {
                        // The comparison is >=, so a change stamped exactly at latestUpdate is
                        // returned again on the next call.
                        var datumSQLParam = new SqlParameter("senasteUppdatering", System.Data.SqlDbType.DateTime)
                        { Value = latestUpdate };
                        cmd.Parameters.Add(datumSQLParam);

                        using (var reader = cmd.ExecuteReader())
                        {
                            lista = StoreCustomerDBHelper.GetCustomersFromReader(store, reader, _hasFaktInkM);
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                errorLogger.LogError(ex);
                // Rethrows after logging, so a partial list is never returned.
                throw;
            }

            return lista;
        }
    }
}
