/*
 * Synchronizes a till's resource schedules with one database context shared across the loop. Each
 * schedule is saved on its own, so a failure is logged and counted without stopping the rest. Only
 * schedules that reach the end of the try block add their ScheduleChangeId to the answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRILEVIO.Controllers.HelpClasses;
using BRILEVIO.Entities;
using BRILEVIO.Enums;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers
{
    public class BookingCalendarResourceSchedulesController : ApiController
    {
        /// <summary>
        /// The till's working periods of its resources into bokningskalenderresurser_schema, each
        /// found by the till's number within the store: Deleted removes it, any other action
        /// stores it. A period whose resource the till has not sent yet is ignored and stays on
        /// the till for a later run. The answer carries the ScheduleChangeIds that were saved.
        /// </summary>
        public HttpResponseMessage Post(List<BookingCalendarResourceSchedule> schedules)
        {
            // A missing body returns 204 without opening the database.
            if (schedules == null)
                return Request.CreateResponse(HttpStatusCode.NoContent, "Schedules was null");

            int ignored = 0;
            int updated = 0;
            int created = 0;
            int deleted = 0;
            var successfullChangeIds = new List<int>();

            using (var context = new FENNENOREntities())
            {
                foreach (var schedule in schedules)
                {
                    try
                    {
                        // The period is matched through its resource's store, and the lookup is
                        // null when the till sends a period for the first time.
                        var schema = context.bokningskalenderresurser_schema.Where(s => s.pckassaid == schedule.PCKassaId && s.bokningskalenderresurser.butiksid == schedule.StoreId).FirstOrDefault();

                        // Deleted counts and reports the change id even when no row existed, so
                        // repeated deletes still succeed.
                        if (schedule.Action == BookingCalendarResourceScheduleAction.Deleted)
                        {
                            if (schema != null)
                            {
                                context.bokningskalenderresurser_schema.Remove(schema);
                                context.SaveChanges();
                            }
                            deleted++;
                        }
                        else
                        {
                            // The resource is looked up by PCKassaUserId, not PCKassaId, within
                            // the same store.
                            var resource = context.bokningskalenderresurser.Where(r => r.pckassaid == schedule.PCKassaUserId && r.butiksid == schedule.StoreId).FirstOrDefault();
                            if (resource == null)
                            {
                                ignored++;
                                // Skipping here leaves the change id out of the answer.
                                continue;
                            }

                            if (schema == null)
                            {
                                // A new row gets only pckassaid here; the fields below are shared
                                // by the create and update paths.
                                schema = new bokningskalenderresurser_schema { pckassaid = schedule.PCKassaId };
                                context.bokningskalenderresurser_schema.Add(schema);
                                created++;
                            }
                            else
                            {
                                updated++;
                            }
                            // resursid is set on updates too, so a period can move to another
                            // resource.
                            schema.resursid = resource.id;
                            schema.startdatum = schedule.StartDate;
                            schema.slutdatum = schedule.EndDate;
                            schema.starttid = schedule.StartTime;
                            schema.sluttid = schedule.EndTime;
                            context.SaveChanges();
                        }
                        successfullChangeIds.Add(schedule.ScheduleChangeId);
                    }
                    catch (Exception ex)
                    {
                        // The failed schedule is counted as ignored and its id is not returned.
                        ErrorHelper.SaveExceptionToServer("ScheduleID: " + schedule.PCKassaId, ex, schedule.StoreId);
                        ignored++;
                    }
                }
            }

            // For example, five schedules with one delete, one unknown resource and three new
            // periods give "(1 ignored, 0 updated, 3 created, 1 deleted)" and four ids.
            return Request.CreateResponse(HttpStatusCode.OK, new
            {
                ResponseMessage = String.Format("Resource schedules syncronized ({0} ignored, {1} updated, {2} created, {3} deleted)", ignored, updated, created, deleted),
                SuccessfullChangeIds = successfullChangeIds
            });
        }
    }
}
