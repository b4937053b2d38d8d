/*
 * Converts the rows of a supplier query into Supplier objects for a given store, skipping any row
 * whose LopNr is -1. For each kept row it turns the Valuta text into a numeric currency id and
 * reads the automatic-order flag. It also trims every text column and sets the store id. The
 * reader is consumed from its current position to the end.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using BRILEVIO.Models;

namespace ZendeTra.HelpClasses
{
  class SupplierDBHelper
  {
    /// <summary>
    /// Returns null when the reader has no rows, but an empty list when every row was skipped for
    /// LopNr -1.
    /// </summary>
    public static List<Supplier> GetSuppliersFromReader(Store store, SqlDataReader sqlDr)
    {
      List<Supplier> result;
      if (sqlDr.HasRows)
      {
        result = new List<Supplier>();
        while (sqlDr.Read())
        {
          try
          {
            // Convert.ToInt32 throws on a null LopNr rather than comparing it, so this test needs
            // a non-null value.
            if (Convert.ToInt32(sqlDr["LopNr"]) != -1)
            {
              Supplier supplier;
              int currencyId = 0;
              bool automatsATSystem = false;

              // Spaces are removed and the text is upper-cased before matching, so "Norska kr"
              // becomes NORSKAKR and maps to 2. A null Valuta is treated as SVENSKAKR.
              var valutaName = sqlDr["Valuta"] != DBNull.Value ? Convert.ToString(sqlDr["Valuta"]).Replace(" ", "").ToUpper() : "SVENSKAKR";

              switch (valutaName)
              {
                case "SVENSKAKR":
                  currencyId = 1;
                  break;
                case "NORSKAKR":
                  currencyId = 2;
                  break;
                case "DANSKAKR":
                  currencyId = 3;
                  break;
                case "EURO":
                  currencyId = 4;
                  break;
                case "USDOLLAR":
                  currencyId = 5;
                  break;
                case "HKDOLLAR":
                  currencyId = 6;
                  break;
                case "PUND":
                  currencyId = 7;
                  break;
                // Any name not listed falls back to id 1, the same id as SVENSKAKR.
                default:
                  currencyId = 1;
                  break;
              }

              // Upper-casing makes both "J" and "j" turn automatic ordering on; null or any other
              // value leaves it off.
              if (sqlDr["AnvandBestPunkt"] != DBNull.Value && Convert.ToString(sqlDr["AnvandBestPunkt"]).ToUpper() == "J")
                automatsATSystem = true;
              supplier = new Supplier();
              supplier.OldID = sqlDr["LopNr"] == DBNull.Value ? -1 : Convert.ToInt32(sqlDr["LopNr"]);
              supplier.CustomerNo = sqlDr["Adress"] == DBNull.Value ? "" : Convert.ToString(sqlDr["Adress"]).Trim();
              supplier.SupplierNo = sqlDr["Nr"] == DBNull.Value ? "" : Convert.ToString(sqlDr["Nr"]).Trim();
              supplier.Name = sqlDr["Namn"] == DBNull.Value ? "" : Convert.ToString(sqlDr["Namn"]).Trim();
              supplier.Address1 = sqlDr["Adress1"] == DBNull.Value ? "" : Convert.ToString(sqlDr["Adress1"]).Trim();
              supplier.Address2 = sqlDr["Adress2"] == DBNull.Value ? "" : Convert.ToString(sqlDr["Adress2"]).Trim();
              supplier.Phone = sqlDr["Telefon"] == DBNull.Value ? "" : Convert.ToString(sqlDr["Telefon"]).Trim();
              supplier.Fax = sqlDr["Fax"] == DBNull.Value ? "" : Convert.ToString(sqlDr["Fax"]).Trim();
              supplier.Email = sqlDr["EPost"] == DBNull.Value ? "" : Convert.ToString(sqlDr["EPost"]).Trim();
              supplier.PostalCode = sqlDr["PostNr"] == DBNull.Value ? "" : Convert.ToString(sqlDr["PostNr"]).Trim();
              supplier.City = sqlDr["Ort"] == DBNull.Value ? "" : Convert.ToString(sqlDr["Ort"]).Trim();
              supplier.Contact = sqlDr["Kontakt"] == DBNull.Value ? "" : Convert.ToString(sqlDr["Kontakt"]).Trim();
              supplier.Note = sqlDr["Notering"] == DBNull.Value ? "" : Convert.ToString(sqlDr["Notering"]).Trim();
              supplier.CurrencyId = currencyId;
              supplier.AntiTheftRegistration = sqlDr["ValutaKurs"] == DBNull.Value ? 0 : Convert.ToInt32(sqlDr["ValutaKurs"]);
              supplier.UseAutomaticOrder = automatsATSystem;
              // The value is kept as a decimal here, unlike ValutaKurs above, which
              // Convert.ToInt32 rounds to a whole number.
              supplier.StockBalanceBeforeAutomaticOrder = sqlDr["BestPunktSumma"] == DBNull.Value ? 0 : Convert.ToDecimal(sqlDr["BestPunktSumma"]);
              supplier.OrgNumber = sqlDr["OrgNr"] == DBNull.Value ? "" : Convert.ToString(sqlDr["OrgNr"]).Trim();
              supplier.StoreID = store.Id;
              result.Add(supplier);
            }
          }
          catch (Exception)
          {
            throw;
          }
        }
      }
      else
        result = null;

      return result;
    }
  }
}
