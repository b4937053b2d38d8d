/*
 * Exposes create, read, update and delete over the pick-list template table, translating between
 * the entity's per-weekday integer columns and the DaysToPrint model's booleans. Each action opens
 * its own context and disposes it before returning. Reads map a flag column to true only when it
 * holds 1, and writes store 1 for true and 0 for false, so a round trip turns any other stored
 * flag value into 0. Post acts as create or update depending on whether the posted Id matches an
 * existing row, and Delete removes the row outright.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRILEVIO.Entities;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers 
{
    public class PickListTemplatesController : ApiController 
    {
        /// <summary>
        /// Returns every template as DaysToPrint, or 404 when the table is empty; Any() and the
        /// foreach each send their own query.
        /// </summary>
        [Authorize]
        public HttpResponseMessage Get()
        {
            var daysToPrint = new List<DaysToPrint>();

            using (var _hk = new FENNENOREntities())
            {
                var mallarPlockListor = _hk.MallarPlockListor.Select(m => m);

                if (mallarPlockListor.Any())
                {
                    foreach (var template in mallarPlockListor)
                    {
                        // Each weekday maps to three values: a flag, a days-back count copied
                        // unchanged, and an afternoon flag. For example mandag = 1,
                        // mandagdagartillbaka = 2, mandageftermiddag = 0 becomes Monday true,
                        // MondayDaysBack 2, MondayAfternoon false.
                        daysToPrint.Add(new DaysToPrint
                        {
                            Id = template.id,
                            TemplateName = template.mallnamn,
                            Monday = template.mandag == 1,
                            Tuesday = template.tisdag == 1,
                            Wednesday = template.onsdag == 1,
                            Thursday = template.torsdag == 1,
                            Friday = template.fredag == 1,
                            Saturday = template.lordag == 1,
                            Sunday = template.sondag == 1,
                            MondayDaysBack = template.mandagdagartillbaka,
                            TuesdayDaysBack = template.tisdagdagartillbaka,
                            WednesdayDaysBack = template.onsdagdagattillbaka,
                            ThursdayDaysBack = template.torsdagdagartillbaka,
                            FridayDaysBack = template.fredagdagartillbaka,
                            SaturdayDaysBack = template.lordagdagartillbaka,
                            SundayDaysBack = template.sondagdagartillbaka,
                            MondayAfternoon = template.mandageftermiddag == 1,
                            TuesdayAfternoon = template.tidageftermiddag == 1,
                            WednesdayAfternoon = template.onsdageftermiddag == 1,
                            ThursdayAfternoon = template.torsdaageftermiddag == 1,
                            FridayAfternoon = template.fredageftermiddag == 1,
                            SaturdayAfternoon = template.lordageftermiddag == 1,
                            SundayAfternoon = template.sondageftermiddag == 1
                        });
                    }

                    return Request.CreateResponse(HttpStatusCode.OK, daysToPrint);
                }

                // The format string has no placeholders, so the text is used as written.
                var message = string.Format("No templates exists in database");

                var error = new HttpError(message);

                // Wrapping the text in HttpError makes the 404 body an object with a Message field
                // rather than a bare string.
                return Request.CreateResponse(HttpStatusCode.NotFound, error);
            }
        }

        /// <summary>
        /// Looks the template up by the posted Id: with no match it inserts a new row and answers
        /// 201 without a body, with a match it overwrites the row and answers 200.
        /// </summary>
        [Authorize]
        public HttpResponseMessage Post(DaysToPrint daysToPrint)
        {
            using (var _hk = new FENNENOREntities())
            {
                var resultTemplate = _hk.MallarPlockListor.Where(m => m.id == daysToPrint.Id).FirstOrDefault();

                if (resultTemplate == null)
                {
                    // The posted Id is not copied, so the new row does not take its id from the
                    // request; booleans become 1 or 0 and days-back counts are saved unchanged.
                    var sqlTemplate = new MallarPlockListor
                                          {
                                              mallnamn = daysToPrint.TemplateName,
                                              mandag = daysToPrint.Monday ? 1 : 0,
                                              tisdag = daysToPrint.Tuesday ? 1 : 0,
                                              onsdag = daysToPrint.Wednesday ? 1 : 0,
                                              torsdag = daysToPrint.Thursday ? 1 : 0,
                                              fredag = daysToPrint.Friday ? 1 : 0,
                                              lordag = daysToPrint.Saturday ? 1 : 0,
                                              sondag = daysToPrint.Sunday ? 1 : 0,
                                              mandagdagartillbaka = daysToPrint.MondayDaysBack,
                                              tisdagdagartillbaka = daysToPrint.TuesdayDaysBack,
                                              onsdagdagattillbaka = daysToPrint.WednesdayDaysBack,
                                              torsdagdagartillbaka = daysToPrint.ThursdayDaysBack,
                                              fredagdagartillbaka = daysToPrint.FridayDaysBack,
                                              lordagdagartillbaka = daysToPrint.SaturdayDaysBack,
                                              sondagdagartillbaka = daysToPrint.SundayDaysBack,
                                              mandageftermiddag = daysToPrint.MondayAfternoon ? 1 : 0,
                                              tidageftermiddag = daysToPrint.TuesdayAfternoon ? 1 : 0,
                                              onsdageftermiddag = daysToPrint.WednesdayAfternoon ? 1 : 0,
                                              torsdaageftermiddag = daysToPrint.ThursdayAfternoon ? 1 : 0,
                                              fredageftermiddag = daysToPrint.FridayAfternoon ? 1 : 0,
                                              lordageftermiddag = daysToPrint.SaturdayAfternoon ? 1 : 0,
                                              sondageftermiddag = daysToPrint.SundayAfternoon ? 1 : 0
                                          };

                    // Add only stages the row; nothing reaches the database until SaveChanges
                    // runs.
                    _hk.MallarPlockListor.Add(sqlTemplate);

                    _hk.SaveChanges();

                    return Request.CreateResponse(HttpStatusCode.Created);
                }

                // The update path assigns all 22 mapped columns on the tracked entity, so a field
                // left out of the request arrives as its model default and overwrites the stored
                // value.
                resultTemplate.mallnamn = daysToPrint.TemplateName;
                resultTemplate.mandag = daysToPrint.Monday ? 1 : 0;
                resultTemplate.tisdag = daysToPrint.Tuesday ? 1 : 0;
                resultTemplate.onsdag = daysToPrint.Wednesday ? 1 : 0;
                resultTemplate.torsdag = daysToPrint.Thursday ? 1 : 0;
                resultTemplate.fredag = daysToPrint.Friday ? 1 : 0;
                resultTemplate.lordag = daysToPrint.Saturday ? 1 : 0;
                resultTemplate.sondag = daysToPrint.Sunday ? 1 : 0;
                resultTemplate.mandagdagartillbaka = daysToPrint.MondayDaysBack;
                resultTemplate.tisdagdagartillbaka = daysToPrint.TuesdayDaysBack;
                resultTemplate.onsdagdagattillbaka = daysToPrint.WednesdayDaysBack;
                resultTemplate.torsdagdagartillbaka = daysToPrint.ThursdayDaysBack;
                resultTemplate.fredagdagartillbaka = daysToPrint.FridayDaysBack;
                resultTemplate.lordagdagartillbaka = daysToPrint.SaturdayDaysBack;
                resultTemplate.sondagdagartillbaka = daysToPrint.SundayDaysBack;
                resultTemplate.mandageftermiddag = daysToPrint.MondayAfternoon ? 1 : 0;
                resultTemplate.tidageftermiddag = daysToPrint.TuesdayAfternoon ? 1 : 0;
                resultTemplate.onsdageftermiddag = daysToPrint.WednesdayAfternoon ? 1 : 0;
                resultTemplate.torsdaageftermiddag = daysToPrint.ThursdayAfternoon ? 1 : 0;
                resultTemplate.fredageftermiddag = daysToPrint.FridayAfternoon ? 1 : 0;
                resultTemplate.lordageftermiddag = daysToPrint.SaturdayAfternoon ? 1 : 0;
                resultTemplate.sondageftermiddag = daysToPrint.SundayAfternoon ? 1 : 0;

                // Because resultTemplate was loaded by this context, change tracking lets
                // SaveChanges write the new values without an explicit attach or state change.
                _hk.SaveChanges();

                return Request.CreateResponse(HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Returns one template by id, or 404 with an HttpError. result is only returned after the
        /// loop replaces it, and if several rows share the id the loop keeps the last one.
        /// </summary>
        [Authorize]
        public HttpResponseMessage Get(int id)
        {
            var result = new DaysToPrint();
            using (var _hk = new FENNENOREntities())
            {
                var mallarPlockListor = _hk.MallarPlockListor.Where(m => m.id == id);

                if (mallarPlockListor.Any())
                {
                    foreach (var template in mallarPlockListor)
                    {
                        result = new DaysToPrint
                        {
                            Id = template.id,
                            TemplateName = template.mallnamn,
                            Monday = template.mandag == 1,
                            Tuesday = template.tisdag == 1,
                            Wednesday = template.onsdag == 1,
                            Thursday = template.torsdag == 1,
                            Friday = template.fredag == 1,
                            Saturday = template.lordag == 1,
                            Sunday = template.sondag == 1,
                            MondayDaysBack = template.mandagdagartillbaka,
                            TuesdayDaysBack = template.tisdagdagartillbaka,
                            WednesdayDaysBack = template.onsdagdagattillbaka,
                            ThursdayDaysBack = template.torsdagdagartillbaka,
                            FridayDaysBack = template.fredagdagartillbaka,
                            SaturdayDaysBack = template.lordagdagartillbaka,
                            SundayDaysBack = template.sondagdagartillbaka,
                            MondayAfternoon = template.mandageftermiddag == 1,
                            TuesdayAfternoon = template.tidageftermiddag == 1,
                            WednesdayAfternoon = template.onsdageftermiddag == 1,
                            ThursdayAfternoon = template.torsdaageftermiddag == 1,
                            FridayAfternoon = template.fredageftermiddag == 1,
                            SaturdayAfternoon = template.lordageftermiddag == 1,
                            SundayAfternoon = template.sondageftermiddag == 1
                        };
                    }

                    return Request.CreateResponse(HttpStatusCode.OK, result);
                }

                var message = string.Format("Template does not exist in database");

                var error = new HttpError(message);

                return Request.CreateResponse(HttpStatusCode.NotFound, error);
            }
        }

        /// <summary>
        /// Removes the row permanently, unlike the flag-based delete used for price-file templates;
        /// an unknown id answers 404 and success answers 204 with no body.
        /// </summary>
        [Authorize]
        public HttpResponseMessage Delete(int id)
        {
            using (var _hk = new FENNENOREntities())
            {
                var resultTemplate = _hk.MallarPlockListor.Where(m => m.id == id).FirstOrDefault();

                if (resultTemplate == null)
                {
                    return Request.CreateResponse(HttpStatusCode.NotFound);
                }

                // Remove marks the entity as deleted; the DELETE is sent at SaveChanges, and the
                // 204 is built only after that call returns.
                _hk.MallarPlockListor.Remove(resultTemplate);

                _hk.SaveChanges();

                return Request.CreateResponse(HttpStatusCode.NoContent);
            }
        }
    }
}
