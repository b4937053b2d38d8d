/*
 * Works out a store's UTC offset in minutes for a given date. It starts from the store's stored
 * offset, or the server's current local offset if none is stored. It then moves that value by an
 * hour when the date's daylight saving state differs from the store's current one. A missing store
 * or any exception gives 0.
 */
using BRILEVIO.Entities;
using System;
using System.Linq;

namespace BRILEVIO.Controllers.HelpClasses
{
    public class TimeZoneHelper
    {
        public static int CalculateTimeZoneOffset(FENNENOREntities hk, int storeId, DateTime specificDateTime)
        {
            try
            {
                var currentStore = hk.butikregister.Where(b => b.id == storeId).FirstOrDefault();
                // An unknown storeId is not an error here and gives 0.
                if (currentStore == null)
                {
                    return 0;
                }

                int timeZoneOffsetInMinutes = 0; 
                if (currentStore.TimeZoneOffset != null)
                {
                    timeZoneOffsetInMinutes = Convert.ToInt32(currentStore.TimeZoneOffset);
                }
                else
                {
                    // With no stored offset, the server's present offset is used, so the result
                    // depends on the server's zone and the season.
                    var now = DateTime.Now;
                    TimeSpan offset = TimeZoneInfo.Local.GetUtcOffset(now.ToLocalTime());
                    timeZoneOffsetInMinutes = Convert.ToInt32(offset.TotalMinutes);
                }

                // A store with no zone id falls back to a fixed Windows zone id; an id that is not
                // found throws and ends in the catch.
                var timeZoneId = currentStore.TimeZoneId ?? "W. Europe Standard Time";
                TimeZoneInfo cstZone = TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
                // A null per-store flag means the zone's own daylight saving support decides.
                var checkDST = currentStore.TimeZoneDSTEnabled ?? cstZone.SupportsDaylightSavingTime;
                if (cstZone.SupportsDaylightSavingTime && checkDST)
                {
                    // This is taken as the store's current time, which decides whether the base
                    // offset already includes the summer hour.
                    var utcdate = DateTime.UtcNow.AddMinutes(timeZoneOffsetInMinutes);
                    if (cstZone.IsDaylightSavingTime(utcdate))
                    {
                        // Är inmatat datum på vinterhalvåret, minus 60 minuter
                        if (!cstZone.IsDaylightSavingTime(specificDateTime))
                        {
                            // Example: a stored summer offset of 120 with a January date gives 60.
                            timeZoneOffsetInMinutes = timeZoneOffsetInMinutes - 60;
                        }
                    }
                    else
                    {
                        // Är inmatat datum på sommarhalvåret, plus 60 minuter
                        if (cstZone.IsDaylightSavingTime(specificDateTime))
                        {
                            // Example: a stored winter offset of 60 with a July date gives 120.
                            timeZoneOffsetInMinutes = timeZoneOffsetInMinutes + 60;
                        }
                    }
                }

                return timeZoneOffsetInMinutes;
            }
            catch
            {
                // Any failure, such as a zone lookup or conversion error, is reported as a zero
                // offset.
                return 0;
            }

        }

    }
}
