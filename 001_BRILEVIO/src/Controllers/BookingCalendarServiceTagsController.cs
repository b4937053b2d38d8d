/*
 * Serves booking calendar service tags over HTTP: the whole list, one tag by id, or the tags of
 * one store. Each action opens its own entity context, queries the tag table, and converts each
 * row through GetService into the API model while the context is still open. It returns 200 with
 * the result or 404 when nothing matches. Any exception is logged through ErrorHelper with 0 as
 * its second argument and answered with 500 carrying the exception data.
 */
using BRILEVIO.Controllers.HelpClasses;
using BRILEVIO.Entities;
using BRILEVIO.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace BRILEVIO.Controllers
{
    public class BookingCalendarServiceTagsController : ApiController
    {
        public HttpResponseMessage Get()
        {
            var services = new List<BookingCalendarServiceTag>();

            try
            {
                using (var entities = new FENNENOREntities())
                {
                    // The query is not run here. Any below sends one query and the foreach sends
                    // another, so an empty table yields 404 rather than an empty list with 200.
                    var bokningskalendertaggar = entities.bokningskalendertaggar.OrderBy(t => t.sorteringsordning);
                    if (bokningskalendertaggar.Any())
                    {
                        foreach (var bokningskalendertagg in bokningskalendertaggar)
                        {
                            services.Add(this.GetService(bokningskalendertagg));
                        }

                        return Request.CreateResponse(HttpStatusCode.OK, services);
                    }

                    return Request.CreateResponse(HttpStatusCode.NotFound, "No servicetags found in database.");
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.SaveExceptionToServer(ex, 0);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(ex));
            }
        }

        public HttpResponseMessage GetById(int serviceTagId)
        {
            try
            {
                using (var entities = new FENNENOREntities())
                {
                    // FirstOrDefault takes the first row with this id and gives null when the id
                    // is absent, which leads to the 404 branch.
                    var bokningskalendertagg = entities.bokningskalendertaggar.Where(t => t.id == serviceTagId).FirstOrDefault();
                    if(bokningskalendertagg != null)
                    {
                        var service = this.GetService(bokningskalendertagg);
                        return Request.CreateResponse(HttpStatusCode.OK, service);
                    }
                    else
                    {
                        return Request.CreateResponse(HttpStatusCode.NotFound, "Service tag not found in database.");
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.SaveExceptionToServer(ex, 0);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(ex));
            }
        }

        public HttpResponseMessage GetByStoreId(int storeId)
        {
            try
            {
                using (var entities = new FENNENOREntities())
                {
                    var bokningskalendertaggar = entities.bokningskalendertaggar.Where(t => t.butiksid == storeId).OrderBy(t => t.sorteringsordning);
                    if (bokningskalendertaggar.Any())
                    {
                        List<BookingCalendarServiceTag> services = new List<BookingCalendarServiceTag>();
                        // ToList pulls the rows into memory first, since GetService is a plain C#
                        // method that LINQ to Entities cannot turn into SQL.
                        services.AddRange(bokningskalendertaggar.ToList().Select(this.GetService));
                        return Request.CreateResponse(HttpStatusCode.OK, services);
                    }
                    else
                    {
                        return Request.CreateResponse(HttpStatusCode.NotFound, "No servicetags found in database.");
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.SaveExceptionToServer(ex, 0);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(ex));
            }
        }

        /// <summary>
        /// Maps one tag row to the API model, and a null row gives null. StoreName reads the row's
        /// butikregister, so this must run before the context is disposed. A missing
        /// sorteringsordning becomes SortIndex 0, so such a tag carries the same index as one
        /// explicitly sorted at 0.
        /// </summary>
        private BookingCalendarServiceTag GetService(bokningskalendertaggar bokningskalendertaggar)
        {
            BookingCalendarServiceTag service = null;

            if (bokningskalendertaggar != null)
            {
                service = new BookingCalendarServiceTag
                {
                    Id = bokningskalendertaggar.id,
                    StoreId = bokningskalendertaggar.butiksid,
                    StoreName = bokningskalendertaggar.butikregister.namn,
                    Tag = bokningskalendertaggar.tagg,
                    SortIndex = bokningskalendertaggar.sorteringsordning ?? 0,
                };
            }
            return service;
        }
    }
}
