/*
 * Maps integer ids to the ImportSource enum and to its member names. It also adds a row to the
 * importkalla set for each enum value that has no row yet. CreateMissingImportSource gets each
 * name from GetImportSourceNameById, only adds entities and never saves hk, so the caller must
 * save the context.
 */
using System;
using System.Linq;
using BRILEVIO.Entities;

namespace BRILEVIO.Enums.Helpers
{
    public static class EnumHelper
    {
        public static ImportSource? GetImportSourceEnumById(int? id)
        {
            // Null, zero and negative ids give null; any positive id is cast, even if no
            // ImportSource member has that value.
            if (id.HasValue && id > 0)
            {
                return (ImportSource)id.Value;
            }

            return null;
        }

        public static string GetImportSourceNameById(int? id)
        {
            if (id.HasValue && id > 0)
            {
                // Enum.GetName returns null for a value with no member, so an unknown positive id
                // yields null, not the empty string.
                return Enum.GetName(typeof(ImportSource), id);
            }

            return "";
        }
        public static void CreateMissingImportSource(FENNENOREntities hk)
        {
            var enumIds = Enum.GetValues(typeof(ImportSource));

            foreach (var enumValue in enumIds)
            {
                // A member with value zero or below gets an empty name from
                // GetImportSourceNameById, so its row is added with "" as importkalla1.
                var enumId = (int)enumValue;
                var name = GetImportSourceNameById(enumId);
                // One lookup per enum value; existing rows are left as they are, even if their
                // name differs.
                var record = hk.importkalla.FirstOrDefault(w => w.id == enumId);

                if (record == null)
                {
                    hk.importkalla.Add(new importkalla
                    {
                        id=enumId,
                        importkalla1=name
                    });
                }
            }
        }
    }
}
