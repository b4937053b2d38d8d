/*
 * Splits the total of one sale into payment rows. It reads the sale's card amounts and BioCheck
 * amounts from the database and books any remainder as cash. The three queries run one after
 * another on the caller's connection, and each reader is closed before the next command executes.
 * A running sum of their amounts decides the cash row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using BRILEVIO.Enums;
using BRILEVIO.Models;

namespace ZendeTra.HelpClasses
{
  internal class PaymentDBHelper
  {
    /// <summary>
    /// The connection must already be open. The same sales number is matched against forsnr in the
    /// card table and against SalongNr in the other two tables.
    /// </summary>
    public static List<Payment> GetPaymentTypesFromDatabase(SqlConnection sqlConnection, int salesNumber, decimal totalPaymentAmount)
    {
      var result = new List<Payment>();
      Payment payment;
      decimal sum = 0;
      SqlCommand sqlCmd = null;
      SqlDataReader sqlDr = null;

      try
      {
        string sSQL;

        #region card

        sSQL = "select Belopp from KB_Korttrans where forsnr = @forsnr";
        using (sqlCmd = new SqlCommand(sSQL, sqlConnection))
        {
          var sqlParam = new SqlParameter("forsnr", SqlDbType.Int);
          sqlParam.Value = salesNumber;
          sqlCmd.Parameters.Add(sqlParam);

          using (sqlDr = sqlCmd.ExecuteReader())
          {
            if (sqlDr.HasRows)
            {
              while (sqlDr.Read())
              {
                payment = new Payment();
                // A null amount still adds a row, with amount 0. Convert.ToInt32 rounds a
                // fractional value to the nearest integer, with halves going to the even one.
                payment.Amount = sqlDr["Belopp"] == DBNull.Value ? 0 : Convert.ToInt32(sqlDr["Belopp"]);
                payment.PaymentMethod = PaymentMethods.Debit;
                result.Add(payment);
                sum += payment.Amount;
              }
            }
          }
        }

        #endregion

        // Only rows with status C or G are read, here and in the KassaBilj query below.
        sSQL = "select BioCheck from Forsalj where SalongNr = @forsnr and (Status = 'C' or Status = 'G')";
        using (sqlCmd = new SqlCommand(sSQL, sqlConnection))
        {
          var sqlParam = new SqlParameter("forsnr", SqlDbType.Int);
          sqlParam.Value = salesNumber;
          sqlCmd.Parameters.Add(sqlParam);

          using (sqlDr = sqlCmd.ExecuteReader())
          {
            if (sqlDr.HasRows)
            {
              while (sqlDr.Read())
              {
                payment = new Payment();
                payment.Amount = sqlDr["BioCheck"] == DBNull.Value ? 0 : Convert.ToInt32(sqlDr["BioCheck"]);
                payment.PaymentMethod = PaymentMethods.Check;
                result.Add(payment);
                sum += payment.Amount;
              }
            }
          }
        }

        sSQL = "select BioCheck from KassaBilj where SalongNr = @forsnr and (Status = 'C' or Status = 'G')";
        using (sqlCmd = new SqlCommand(sSQL, sqlConnection))
        {
          var sqlParam = new SqlParameter("forsnr", SqlDbType.Int);
          sqlParam.Value = salesNumber;
          sqlCmd.Parameters.Add(sqlParam);

          using (sqlDr = sqlCmd.ExecuteReader())
          {
            if (sqlDr.HasRows)
            {
              while (sqlDr.Read())
              {
                payment = new Payment();
                payment.Amount = sqlDr["BioCheck"] == DBNull.Value ? 0 : Convert.ToInt32(sqlDr["BioCheck"]);
                payment.PaymentMethod = PaymentMethods.Check;
                result.Add(payment);
                sum += payment.Amount;
              }
            }
          }
        }

        // Cash covers the rest only when the rest is positive. A total of 250 with card 100 and
        // check 50 adds cash 100; card and check summing to 250 or more add no cash row.
        if ((totalPaymentAmount - sum) > 0)
        {
          payment = new Payment();
          payment.Amount = totalPaymentAmount - sum;
          payment.PaymentMethod = PaymentMethods.Cash;
          result.Add(payment);
        }

        return result;
      }
      catch (Exception)
      {
        throw;
      }
      finally
      {
        if (sqlDr != null) sqlDr.Close();
        if (sqlCmd != null) sqlCmd.Dispose();
      }
    }
  }
}
