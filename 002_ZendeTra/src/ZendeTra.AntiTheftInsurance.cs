/*
 * Implements two IZendeTra members against the store SQL database and adds a barcode mapper.
 * CheckIfInvoiceRowsExists reports whether an invoice number has any joined rows.
 * UpdateAntiTheftInsurance flags an item's konfektyr record when its supplier is found in levreg
 * with a currency rate. Both open a connection per call through CreateConnection, log failures
 * through errorLogger and rethrow, so callers still see the exception.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using HK = BRILEVIO.Models;
using HKAss = BRILEVIO.Models.Assortment;
using Db = System.Data.DataTable;
using System.Data.SqlTypes;
using System.Security.Cryptography;
using PCKassaAPI;
using _Supplier = PCKassaAPI.Supplier;
using BRILEVIO;

namespace ZendeTra
{
    public sealed partial class ZendeTra : IZendeTra
    {
        bool IZendeTra.CheckIfInvoiceRowsExists(int invoiceNumber)
        {
            bool returnValue = false;

            try
            {
                // ExecuteReader is called without Open, so the connection CreateConnection returns
                // must already be open.
                using (SqlConnection conn = CreateConnection())
                {
                    // The inner join yields rows only when the Faktura header with this Nr has at
                    // least one FakturaRader row linked by LopNr = LopNrFaktura.
                    String sqlCheckIfInvoiceRowsExists = @"SELECT *
                                                           FROM Faktura f
                                                           INNER JOIN FakturaRader fr
	                                                           ON f.LopNr = fr.LopNrFaktura
                                                           WHERE f.Nr = @invoiceNumber";

                    using (SqlCommand cmd = new SqlCommand(sqlCheckIfInvoiceRowsExists, conn))
                    {
                        SqlParameter parmInvoiceNumber = new SqlParameter("invoiceNumber", SqlDbType.Int);
                        parmInvoiceNumber.Value = invoiceNumber;
                        cmd.Parameters.Add(parmInvoiceNumber);

                        SqlDataReader reader = cmd.ExecuteReader();

                        // Only presence matters: HasRows is read and no row is consumed.
                        if (reader.HasRows)
                        {
                            returnValue = true;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                errorLogger.LogError(new System.Exception("GetInvoiceSale()", ex));
                // A bare throw keeps the original stack trace after logging.
                throw;
            }

            return returnValue;
        }

        void IZendeTra.UpdateAntiTheftInsurance(PCKassaAPI.Item item)
        {
            // Supplier name and item number are the lookup keys, so a null item or blank values
            // end the call with an info log rather than an exception.
            if (item == null ||
                item.Supplier == null ||
                string.IsNullOrWhiteSpace(item.Supplier.Name) ||
                string.IsNullOrWhiteSpace(item.ItemNumber)
            )
            {
                errorLogger.LogInfo("IZendeTra.UpdateAntiTheftInsurance: There is missing properties. Can not update.");
                return;
            }

            SqlCommand cmdUpdate = null;
            SqlCommand cmdSelect = null;
            SqlDataReader reader = null;

            try
            {
                using (SqlConnection conn = CreateConnection())
                {
                    // A supplier counts only when ValutaKurs is set. A supplier missing from
                    // levreg, or one lacking a rate, leaves konfektyr untouched.
                    String sqlSelectLevReg = @"SELECT *
                                                FROM levreg
                                                WHERE Namn = @supplierName
	                                                AND ValutaKurs IS NOT NULL";

                    cmdSelect = new SqlCommand(sqlSelectLevReg, conn);
                    cmdSelect.Parameters.AddWithValue("supplierName", item.Supplier.Name.Trim());
                    reader = cmdSelect.ExecuteReader();

                    if (reader.HasRows)
                    {
                        // The reader is closed before the UPDATE runs on the same connection,
                        // because a SqlConnection without MARS refuses a second command while a
                        // reader is open.
                        reader.Close();
                        cmdSelect.Dispose();

                        String sqlUpdateKonfektyr = @"UPDATE konfektyr
                                                            SET TransSReg = 'J'
                                                            WHERE ArtikelNr = @itemNumber";

                        cmdUpdate = new SqlCommand(sqlUpdateKonfektyr, conn);
                        // Every konfektyr row with this ArtikelNr gets TransSReg = 'J'. The number
                        // is trimmed first, so ' 1001 ' is sent as '1001'.
                        cmdUpdate.Parameters.AddWithValue("itemNumber", item.ItemNumber.Trim());
                        cmdUpdate.ExecuteNonQuery();
                    }
                }
            }
            catch (System.Exception ex)
            {
                errorLogger.LogError(new System.Exception("IZendeTra.UpdateAntiTheftInsurance", ex));
                throw;
            }
            finally
            {
                // The finally block releases whatever was created on any path. Closing the already
                // closed reader or disposing cmdSelect a second time has no further effect.
                if (reader != null)
                {
                    reader.Close();
                }

                if (cmdSelect != null)
                {
                    cmdSelect.Dispose();
                }

                if (cmdUpdate != null)
                {
                    cmdUpdate.Dispose();
                }
            }
        }

        /// <summary>
        /// Copies only Barcode into a new PCKassaAPI.AlternateBarcode; a null x throws
        /// NullReferenceException.
        /// </summary>
        static PCKassaAPI.AlternateBarcode MapAlternateBarcode(HK.AlternateBarcode x)
        {
            return new PCKassaAPI.AlternateBarcode
            {
                Barcode = x.Barcode
            };
        }
    }
}
