/*
 * Turns the rows of a customer query into StoreCustomer objects, one per row. Payment terms,
 * delivery terms, delivery method and customer category are built as nested objects from columns
 * of the same row. GetCustomerFromReader reuses the list builder and keeps its first entry.
 * Reading starts at the reader's current position, so rows already read are not revisited. Every
 * column named here must be present, since a missing column makes the name lookup throw.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using BRILEVIO.Models;

namespace ZendeTra.HelpClasses
{
  public static class StoreCustomerDBHelper
  {
    /// <summary>
    /// Returns null, not an empty list, when the reader has no rows. hasFaktInkM tells whether the
    /// FaktInkM column exists, and that column is only read when it is true.
    /// </summary>
    public static List<StoreCustomer> GetCustomersFromReader(Store store, SqlDataReader dr, bool hasFaktInkM)
    {
      List<StoreCustomer> result;
      if (dr.HasRows)
      {
        result = new List<StoreCustomer>();
        while (dr.Read())
        {
          var customer = new StoreCustomer();
          customer.Id = Convert.ToInt32(dr["LopNr"]);
          // Null text columns become empty strings rather than null, here and below.
          customer.CustomerNumber = dr["KundNr"] == DBNull.Value ? "" : Convert.ToString(dr["KundNr"]);
          // Each nested object is built only when its key column is non-null; otherwise the
          // property stays null. Its text fields fall back to empty strings and its numbers to 0.
          customer.PaymentTerms = dr["BetVLopNr"] == DBNull.Value ? null : new PaymentTerms()
          {
            Id = Convert.ToInt32(dr["BetVLopNr"]),
            Code = dr["bvKod"] == DBNull.Value ? "" : Convert.ToString(dr["bvKod"]),
            Name = dr["bvBenamning"] == DBNull.Value ? "" : Convert.ToString(dr["bvBenamning"]),
            Days = dr["bvDagar"] == DBNull.Value ? 0 : Convert.ToInt32(dr["bvDagar"]),
          };
          customer.DeliveryTerms = dr["LevVLopNr"] == DBNull.Value ? null : new DeliveryTerms()
          {
            Id = Convert.ToInt32(dr["LevVLopNr"]),
            Code = dr["lvKod"] == DBNull.Value ? "" : Convert.ToString(dr["lvKod"]),
            Name = dr["lvBenamning"] == DBNull.Value ? "" : Convert.ToString(dr["lvBenamning"])
          };
          customer.DeliveryMethod = dr["LevSLopNr"] == DBNull.Value ? null : new DeliveryMethod()
          {
            Id = Convert.ToInt32(dr["LevSLopNr"]),
            Code = dr["lsKod"] == DBNull.Value ? "" : Convert.ToString(dr["lsKod"]),
            Name = dr["lsBenamning"] == DBNull.Value ? "" : Convert.ToString(dr["lsBenamning"]),
          };
          customer.CustomerCategory = dr["KategoriLopNr"] == DBNull.Value ? null : new StoreCustomerCategory()
          {
            Id = Convert.ToInt32(dr["KategoriLopNr"]),
            Category = dr["Kategori"] == DBNull.Value ? "" : Convert.ToString(dr["Kategori"]),
            Note = dr["Anteckning"] == DBNull.Value ? "" : Convert.ToString(dr["Anteckning"]),
            InsuranceCompany = dr["FBolag"] != DBNull.Value && string.CompareOrdinal(Convert.ToString(dr["FBolag"]), "N") != 0,
            SPCSCode = dr["Kod"] == DBNull.Value ? "" : Convert.ToString(dr["Kod"]),
            RequireIdentification = dr["KravID"] != DBNull.Value && string.CompareOrdinal(Convert.ToString(dr["KravID"]), "N") != 0,
            NoBonus = dr["EjBonus"] != DBNull.Value && string.CompareOrdinal(Convert.ToString(dr["EjBonus"]), "N") != 0,
            SPCSArticle = dr["SPCSArtikel"] == DBNull.Value ? "" : Convert.ToString(dr["SPCSArtikel"]),
            SPCSText = dr["SPCSTextrad"] == DBNull.Value ? "" : Convert.ToString(dr["SPCSTextrad"]),
            HandlingCharge = dr["ExpAvgift"] != DBNull.Value && string.CompareOrdinal(Convert.ToString(dr["ExpAvgift"]), "N") != 0,
            DiscountCustomerNumber = dr["KundNr"] == DBNull.Value ? "" : Convert.ToString(dr["KundNr"]),
            BillIncludingVAT = hasFaktInkM ? dr["FaktInkM"] != DBNull.Value && string.CompareOrdinal(Convert.ToString(dr["FaktInkM"]), "N") != 0 : false
          };
          customer.Company = dr["Foretag"] == DBNull.Value ? "" : Convert.ToString(dr["Foretag"]);
          customer.OrgNumber = dr["OrgNr"] == DBNull.Value ? "" : Convert.ToString(dr["OrgNr"]);
          customer.FirstName = dr["Fornamn"] == DBNull.Value ? "" : Convert.ToString(dr["Fornamn"]);
          customer.LastName = dr["Efternamn"] == DBNull.Value ? "" : Convert.ToString(dr["Efternamn"]);
          customer.Address = dr["Adress"] == DBNull.Value ? "" : Convert.ToString(dr["Adress"]);
          customer.PostalCode = dr["PostNr"] == DBNull.Value ? "" : Convert.ToString(dr["PostNr"]);
          customer.City = dr["Ort"] == DBNull.Value ? "" : Convert.ToString(dr["Ort"]);
          customer.Telephone = dr["Telefon"] == DBNull.Value ? "" : Convert.ToString(dr["Telefon"]);
          customer.CellPhone = dr["Mobil"] == DBNull.Value ? "" : Convert.ToString(dr["Mobil"]);
          customer.Fax = dr["Fax"] == DBNull.Value ? "" : Convert.ToString(dr["Fax"]);
          customer.Reference = dr["Referens"] == DBNull.Value ? "" : Convert.ToString(dr["Referens"]);
          customer.Email = dr["EpostAdr"] == DBNull.Value ? "" : Convert.ToString(dr["EpostAdr"]);
          customer.CreditOk = dr["KreditOK"] != DBNull.Value && string.CompareOrdinal(Convert.ToString(dr["KreditOK"]), "N") != 0;
          customer.Note = dr["Notering"] == DBNull.Value ? "" : Convert.ToString(dr["Notering"]);
          customer.Newsletter = dr["Nyhetsbrev"] != DBNull.Value && string.CompareOrdinal(Convert.ToString(dr["Nyhetsbrev"]), "N") != 0;
          customer.DeliveryAddress = dr["LevAdress"] == DBNull.Value ? "" : Convert.ToString(dr["LevAdress"]);
          customer.DeliveryPostNumber = dr["LevPostnr"] == DBNull.Value ? "" : Convert.ToString(dr["LevPostnr"]);
          customer.DeliveryCity = dr["LevOrt"] == DBNull.Value ? "" : Convert.ToString(dr["LevOrt"]);
          customer.SummaryInvoicing = dr["SamFakt"] != DBNull.Value && string.CompareOrdinal(Convert.ToString(dr["SamFakt"]), "N") != 0;
          // Convert.ToInt32 rounds a fractional balance to the nearest integer, with halves going
          // to the even one.
          customer.Saldo = dr["Saldo"] == DBNull.Value ? 0 : Convert.ToInt32(dr["Saldo"]);
          customer.ShowPriceOnDeliveryOrder = dr["VisaPrisFL"] != DBNull.Value && string.CompareOrdinal(Convert.ToString(dr["VisaPrisFL"]), "N") != 0;
          customer.ShowDiscountOnDeliveryOrder = dr["VisaRabFL"] != DBNull.Value && string.CompareOrdinal(Convert.ToString(dr["VisaRabFL"]), "N") != 0;
          // Every customer gets the id of the store passed in, not a value from the row.
          customer.StoreId = store.Id;

          result.Add(customer);
        }
      }
      else
        result = null;

      return result;
    }

    /// <summary>
    /// Reads every remaining row through GetCustomersFromReader before keeping the first one, and
    /// returns null when there were none.
    /// </summary>
    public static StoreCustomer GetCustomerFromReader(Store store, SqlDataReader dr, bool hasFaktInkM)
    {
      var customers = GetCustomersFromReader(store, dr, hasFaktInkM);
      return customers == null ? null : customers.First();
    }
  }
}
