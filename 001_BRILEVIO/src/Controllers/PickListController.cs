/*
 * Builds the pick list schedule for every store. For each store id it picks one PlockListorSchema
 * row and flattens its template's weekday flags, days-back values and afternoon flags into a
 * DaysToPrint. A row with StandardMall 0 whose start and end dates enclose the current time wins;
 * otherwise the store's StandardMall 1 row is used; a store with neither is left out. The whole
 * list is returned in a single OK response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using BRILEVIO.Entities;
using BRILEVIO.Models;
using System.Web.Http;
using System.Net.Http;
using System.Net;

namespace BRILEVIO.Controllers
{
    /// <summary>
    /// Exposes one authorized GET with no parameters, and all of its data comes from a
    /// FENNENOREntities context opened for that request.
    /// </summary>
    public class PickListController : ApiController
    {
        [Authorize]
        public HttpResponseMessage Get()
        {
            // Collects at most one entry per store, in the order the store ids come back from
            // butikregister.
            List<DaysToPrint> listToPrint = new List<DaysToPrint>();

            // One context serves the store query and every per-store lookup. The navigation
            // properties MallarPlockListor and butikregister are read while it is still open,
            // before it is disposed at the end of the using block.
            using (FENNENOREntities hk = new FENNENOREntities())
            {
                // Get all stores
                var allStores = hk.butikregister.Select(s => s.id);

                // Loop through all stores
                foreach (var store in allStores)
                {
                    // Linq get weekdaytemplate with store id, enddate is larger than todays date and startdate is smaller than todays date.
                    var currentWeekDayWithPlockTemplateStandardButik = hk.PlockListorSchema.Where(p => p.ButikId == store && p.StandardMall == 0 && p.StartDatum <= DateTime.Now && p.SlutDatum >= DateTime.Now).FirstOrDefault();

                    // The dated row must have StartDatum at or before now and SlutDatum at or
                    // after now, both inclusive. FirstOrDefault takes the first matching row the
                    // database returns, and no order is applied. Example: a row running from the
                    // 1st to the 30th, checked on the 15th, is chosen ahead of the store's
                    // standard row.
                    if (currentWeekDayWithPlockTemplateStandardButik != null) // Store has a week day template
                    {
                        // Each weekday and afternoon flag is stored as a number and becomes true
                        // only when it equals 1, so 0, 2 or any other value reads as false. The
                        // DaysBack values are copied unchanged. Id is the schedule row's id, not
                        // the template's, while TemplateName and the flags come from the linked
                        // MallarPlockListor and StoreName comes from the linked butikregister.
                        listToPrint.Add(new DaysToPrint()
                        {
                            Id = currentWeekDayWithPlockTemplateStandardButik.id,
                            TemplateName = currentWeekDayWithPlockTemplateStandardButik.MallarPlockListor.mallnamn,
                            Monday = currentWeekDayWithPlockTemplateStandardButik.MallarPlockListor.mandag == 1,
                            Tuesday = currentWeekDayWithPlockTemplateStandardButik.MallarPlockListor.tisdag == 1,
                            Wednesday = currentWeekDayWithPlockTemplateStandardButik.MallarPlockListor.onsdag == 1,
                            Thursday = currentWeekDayWithPlockTemplateStandardButik.MallarPlockListor.torsdag == 1,
                            Friday = currentWeekDayWithPlockTemplateStandardButik.MallarPlockListor.fredag == 1,
                            Saturday = currentWeekDayWithPlockTemplateStandardButik.MallarPlockListor.lordag == 1,
                            Sunday = currentWeekDayWithPlockTemplateStandardButik.MallarPlockListor.sondag == 1,
                            MondayDaysBack = currentWeekDayWithPlockTemplateStandardButik.MallarPlockListor.mandagdagartillbaka,
                            TuesdayDaysBack = currentWeekDayWithPlockTemplateStandardButik.MallarPlockListor.tisdagdagartillbaka,
                            WednesdayDaysBack = currentWeekDayWithPlockTemplateStandardButik.MallarPlockListor.onsdagdagattillbaka,
                            ThursdayDaysBack = currentWeekDayWithPlockTemplateStandardButik.MallarPlockListor.torsdagdagartillbaka,
                            FridayDaysBack = currentWeekDayWithPlockTemplateStandardButik.MallarPlockListor.fredagdagartillbaka,
                            SaturdayDaysBack = currentWeekDayWithPlockTemplateStandardButik.MallarPlockListor.lordagdagartillbaka,
                            SundayDaysBack = currentWeekDayWithPlockTemplateStandardButik.MallarPlockListor.sondagdagartillbaka,
                            MondayAfternoon = currentWeekDayWithPlockTemplateStandardButik.MallarPlockListor.mandageftermiddag == 1,
                            TuesdayAfternoon = currentWeekDayWithPlockTemplateStandardButik.MallarPlockListor.tidageftermiddag == 1,
                            WednesdayAfternoon = currentWeekDayWithPlockTemplateStandardButik.MallarPlockListor.onsdageftermiddag == 1,
                            ThursdayAfternoon = currentWeekDayWithPlockTemplateStandardButik.MallarPlockListor.torsdaageftermiddag == 1,
                            FridayAfternoon = currentWeekDayWithPlockTemplateStandardButik.MallarPlockListor.fredageftermiddag == 1,
                            SaturdayAfternoon = currentWeekDayWithPlockTemplateStandardButik.MallarPlockListor.lordageftermiddag == 1,
                            SundayAfternoon = currentWeekDayWithPlockTemplateStandardButik.MallarPlockListor.sondageftermiddag == 1,
                            StoreName = currentWeekDayWithPlockTemplateStandardButik.butikregister.kortnamn,
                            StoreId = currentWeekDayWithPlockTemplateStandardButik.ButikId,
                        });
                    }
                    else // Store not using a weekday template, general template for choosen store is used instead.
                    {
                        // Linq get standard template for specific store
                        var currentStandardPlockTemplateStandardButik = hk.PlockListorSchema.Where(p => p.ButikId == store && p.StandardMall == 1).FirstOrDefault();

                        // The fallback ignores StartDatum and SlutDatum, so a standard row applies
                        // whatever its dates are. A store whose dated row has expired, for example
                        // one that ended yesterday, also lands here.
                        if (currentStandardPlockTemplateStandardButik != null) // Store has general/standard template
                        {
                            // Uses the same field mapping as the dated branch, so a change to one
                            // mapping must also be made in the other to keep both kinds of rows
                            // alike.
                            listToPrint.Add(new DaysToPrint()
                            {
                                Id = currentStandardPlockTemplateStandardButik.id,
                                TemplateName = currentStandardPlockTemplateStandardButik.MallarPlockListor.mallnamn,
                                Monday = currentStandardPlockTemplateStandardButik.MallarPlockListor.mandag == 1,
                                Tuesday = currentStandardPlockTemplateStandardButik.MallarPlockListor.tisdag == 1,
                                Wednesday = currentStandardPlockTemplateStandardButik.MallarPlockListor.onsdag == 1,
                                Thursday = currentStandardPlockTemplateStandardButik.MallarPlockListor.torsdag == 1,
                                Friday = currentStandardPlockTemplateStandardButik.MallarPlockListor.fredag == 1,
                                Saturday = currentStandardPlockTemplateStandardButik.MallarPlockListor.lordag == 1,
                                Sunday = currentStandardPlockTemplateStandardButik.MallarPlockListor.sondag == 1,
                                MondayDaysBack = currentStandardPlockTemplateStandardButik.MallarPlockListor.mandagdagartillbaka,
                                TuesdayDaysBack = currentStandardPlockTemplateStandardButik.MallarPlockListor.tisdagdagartillbaka,
                                WednesdayDaysBack = currentStandardPlockTemplateStandardButik.MallarPlockListor.onsdagdagattillbaka,
                                ThursdayDaysBack = currentStandardPlockTemplateStandardButik.MallarPlockListor.torsdagdagartillbaka,
                                FridayDaysBack = currentStandardPlockTemplateStandardButik.MallarPlockListor.fredagdagartillbaka,
                                SaturdayDaysBack = currentStandardPlockTemplateStandardButik.MallarPlockListor.lordagdagartillbaka,
                                SundayDaysBack = currentStandardPlockTemplateStandardButik.MallarPlockListor.sondagdagartillbaka,
                                MondayAfternoon = currentStandardPlockTemplateStandardButik.MallarPlockListor.mandageftermiddag == 1,
                                TuesdayAfternoon = currentStandardPlockTemplateStandardButik.MallarPlockListor.tidageftermiddag == 1,
                                WednesdayAfternoon = currentStandardPlockTemplateStandardButik.MallarPlockListor.onsdageftermiddag == 1,
                                ThursdayAfternoon = currentStandardPlockTemplateStandardButik.MallarPlockListor.torsdaageftermiddag == 1,
                                FridayAfternoon = currentStandardPlockTemplateStandardButik.MallarPlockListor.fredageftermiddag == 1,
                                SaturdayAfternoon = currentStandardPlockTemplateStandardButik.MallarPlockListor.lordageftermiddag == 1,
                                SundayAfternoon = currentStandardPlockTemplateStandardButik.MallarPlockListor.sondageftermiddag == 1,
                                StoreName = currentStandardPlockTemplateStandardButik.butikregister.kortnamn,
                                StoreId = currentStandardPlockTemplateStandardButik.ButikId,
                            });
                        }
                    }
                }
            }

            // Stores with neither kind of row add nothing, so the response is an empty list, not
            // null, when no store has a schedule.
            return Request.CreateResponse(HttpStatusCode.OK, listToPrint);
        }
    }
}
