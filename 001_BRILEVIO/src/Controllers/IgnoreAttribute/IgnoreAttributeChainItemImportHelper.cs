/*
 * Stores the settings object IgnoreAttributeChainItemImport as key/value rows, one row per public
 * property, keyed by the property name. Get builds a new object and fills each property that has a
 * matching row, turning the stored string into the property's type. Post writes every property
 * back as a string, updating rows that exist and adding ones that do not.
 */
using BRILEVIO.Entities;
using BRILEVIO.Models;
using System;
using System.Linq;
using System.Reflection;

namespace BRILEVIO.Controllers.IgnoreAttribute
{
    public class IgnoreAttributeChainItemImportHelper
    {
        public static IgnoreAttributeChainItemImport Get()
        {
            IgnoreAttributeChainItemImport ignoreAttributeChainItemImport = new IgnoreAttributeChainItemImport();
            using (FENNENOREntities db = new FENNENOREntities())
            {
                Type tModel = ignoreAttributeChainItemImport.GetType();
                PropertyInfo[] pis = tModel.GetProperties();

                foreach (PropertyInfo pi in pis)
                {
                    // A property with no stored row keeps the default value from its constructor.
                    var storedProp = db.ignoreraattributkedjeartikelimport.FirstOrDefault(i => i.nyckel == pi.Name);
                    if (storedProp != null)
                    {
                        // A stored value that cannot be converted to the property's type makes
                        // ChangeType throw, so Get fails.
                        object tempValue = Convert.ChangeType(storedProp.varde, pi.PropertyType);
                        pi.SetValue(ignoreAttributeChainItemImport, tempValue, null);
                    }
                }
            }
            return ignoreAttributeChainItemImport;
        }

        public static void Post(IgnoreAttributeChainItemImport ignoreAttributeChainItemImport)
        {
            using (FENNENOREntities db = new FENNENOREntities())
            {
                Type tModel = ignoreAttributeChainItemImport.GetType();
                PropertyInfo[] pis = tModel.GetProperties();

                foreach (PropertyInfo pi in pis)
                {
                    var storedProp = db.ignoreraattributkedjeartikelimport.FirstOrDefault(i => i.nyckel == pi.Name);
                    if (storedProp != null)
                    {
                        // A null property value is stored as an empty string.
                        storedProp.varde = Convert.ToString(pi.GetValue(ignoreAttributeChainItemImport, null) ?? "");
                    }
                    else 
                    {
                        db.ignoreraattributkedjeartikelimport.Add(new ignoreraattributkedjeartikelimport()
                        {
                            nyckel = pi.Name,
                            varde = Convert.ToString(pi.GetValue(ignoreAttributeChainItemImport, null) ?? "")
                        });
                    }
                }
                // All updates and inserts are saved in one call at the end.
                db.SaveChanges();
            }
        }
    }
}
