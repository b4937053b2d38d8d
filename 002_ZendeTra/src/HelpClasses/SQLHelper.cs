/*
 * Builds SQL text for a date literal or column, wrapped in Convert with style 103 for FR and UK,
 * and for Norge or Finland only when norgeOwnDate is true.
 */
using System;

namespace ZendeTra.HelpClasses
{
  public class SQLHelper
  {
    public static string SqlStringToDateTime(string stringDate, string country, bool norgeOwnDate = false, bool isColumn = false)
    {
      string escapedDate = stringDate == null ? null : stringDate.Replace("'", "''");
      switch (country)
      {
        case "FR":
        case "UK":
        case "Norge" when norgeOwnDate:
        case "Finland" when norgeOwnDate:
          // A column expression goes in unquoted; a literal is quoted, with its single quotes
          // doubled.
          if (isColumn)
            return string.Format("Convert(DATETIME, {0}, 103)", stringDate);
          return string.Format("Convert(DATETIME, '{0}', 103)", escapedDate);
        default:
          if (isColumn)
            return stringDate;
          else
            return "'" + escapedDate + "'";
      }
    }
  }
}
