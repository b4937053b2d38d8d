/*
 * Builds number formats based on the invariant culture with custom separators.
 */
using System.Web;
using System.Globalization;

namespace BRILEVIO.Controllers.HelpClasses
{
    public class FormatHelper
    {
        public static NumberFormatInfo GetNumberFormat(string groupSeperator = " ", string decimalSeperator = ",")
        {
            // Cloned because the invariant culture's format is read-only, and setting separators
            // on it would throw.
            var nfi = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
            nfi.NumberGroupSeparator = groupSeperator;
            nfi.NumberDecimalSeparator = decimalSeperator;

            return nfi;
        }


    }
}
