/*
 * Binds a discount group's fields to the named parameters of a SqlCommand in two steps.
 * CreateParameters declares the eleven parameters, and SetParameters fills their values from a
 * DiscountGroup. The declaration must happen first, since the fill step looks each parameter up by
 * name.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using BRILEVIO.Models;

namespace ZendeTra.HelpClasses
{
  internal static class DiscountGroupDBHelper
  {
    public static void CreateParameters(SqlCommand cmd)
    {
      cmd.Parameters.Add("@Benamning", SqlDbType.Char);
      cmd.Parameters.Add("@Antal", SqlDbType.Int);
      cmd.Parameters.Add("@Rabatt", SqlDbType.Money);
      cmd.Parameters.Add("@RabattTyp", SqlDbType.Char);
      cmd.Parameters.Add("@Kombi", SqlDbType.Char);
      cmd.Parameters.Add("@FranDatum", SqlDbType.Char);
      cmd.Parameters.Add("@TillDatum", SqlDbType.Char);
      cmd.Parameters.Add("@Enhet", SqlDbType.Char);
      cmd.Parameters.Add("@AntalTill", SqlDbType.Int);
      cmd.Parameters.Add("@RabArtikel", SqlDbType.Char);
      cmd.Parameters.Add("@Varugrupp", SqlDbType.Int);
    }

    public static void SetParameters(SqlCommand cmd, DiscountGroup discountGroup, int? departmentId)
    {
      cmd.Parameters["@Benamning"].Value = discountGroup.Name;
      cmd.Parameters["@Antal"].Value = discountGroup.AmountFrom;
      // A cheapest-for-free group is stored as a discount of -1 in place of its Discount value.
      cmd.Parameters["@Rabatt"].Value = discountGroup.CheapestForFree ? -1 : discountGroup.Discount;
      cmd.Parameters["@RabattTyp"].Value = discountGroup.NewPrice ? "N" : "K";
      cmd.Parameters["@Kombi"].Value = discountGroup.AllArticlesOnly ? "J" : "N";
      // The custom format uses literal hyphens, so the text is the same under any culture.
      cmd.Parameters["@FranDatum"].Value = discountGroup.ValidFrom.ToString("yyyy-MM-dd");
      if (discountGroup.ValidTo != null)
        cmd.Parameters["@TillDatum"].Value = discountGroup.ValidTo.Value.ToString("yyyy-MM-dd");
      else
        cmd.Parameters["@TillDatum"].Value = DBNull.Value;
      cmd.Parameters["@Enhet"].Value = discountGroup.PercentDiscount ? "%" : "kr";
      if (discountGroup.AmountTo != null)
        cmd.Parameters["@AntalTill"].Value = discountGroup.AmountTo.Value;
      else
        cmd.Parameters["@AntalTill"].Value = DBNull.Value;
      if (discountGroup.DiscountIndividualItems != null)
        cmd.Parameters["@RabArtikel"].Value = discountGroup.DiscountIndividualItems.Value ? "J" : "N";
      else
        cmd.Parameters["@RabArtikel"].Value = DBNull.Value;
      // The stored department is the departmentId argument; ChainDepartmentId only decides whether
      // one is written. ChainDepartmentId 5 with departmentId 12 stores 12, and a null
      // departmentId stores DBNull. A null ChainDepartmentId stores DBNull whatever departmentId
      // holds.
      if (discountGroup.ChainDepartmentId.HasValue)
        cmd.Parameters["@Varugrupp"].Value = (object)departmentId ?? DBNull.Value;
      else
        cmd.Parameters["@Varugrupp"].Value = DBNull.Value;
    }
  }
}
