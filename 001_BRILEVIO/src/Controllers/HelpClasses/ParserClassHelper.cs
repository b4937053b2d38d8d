/*
 * Splits delimited strings into int or string arrays. Null or empty input gives an empty array. A
 * failure is logged through ErrorHelper with the input and separator, then rethrown.
 */
using System;
using System.Web;

namespace BRILEVIO.Controllers.HelpClasses
{
    public class ParserClassHelper
    {
        public static int[] StringToIntArray(string str, char seperator)
        {
            if (str != null && str.Length > 0)
            {
                try
                {
                    // Trailing separators are removed first, so "1,2," gives [1,2] and not an
                    // extra trailing element.
                    str = str.TrimEnd(seperator);
                    var unitStringValues = str.Split(seperator);
                    var unitValues = new int[unitStringValues.Length];

                    for (var i = 0; i < unitStringValues.Length; i++)
                    {
                        // An empty segment between separators keeps its default of 0, so "1,,3"
                        // gives [1,0,3]. A non-numeric segment makes int.Parse throw, which is
                        // logged and rethrown.
                        if (!unitStringValues[i].Equals(""))
                            unitValues[i] = int.Parse(unitStringValues[i]);
                    }

                    return unitValues;
                }
                catch (Exception ex)
                {
                    ErrorHelper.SaveExceptionToServer(string.Format("String: {0} Seperator: {1}", str, seperator), ex, 0);
                    throw;
                }
            }

            return new int[0];
        }

        public static string[] StringToStringArray(string str, char seperator)
        {
            if (str != null && str.Length > 0)
            {
                try
                {
                    // No trimming is done here, so "a,b," yields three elements, the last one
                    // empty.
                    var strArray = str.Split(seperator);

                    return strArray;
                }
                catch (Exception ex)
                {
                    ErrorHelper.SaveExceptionToServer(string.Format("String: {0} Seperator: {1}", str, seperator), ex, 0);
                    throw;
                }
            }

            return new string[0];
        }


    }
}
