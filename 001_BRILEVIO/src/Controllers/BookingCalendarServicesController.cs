/*
 * Serves read-only lookups of booking-calendar services: all of them, one by id, or those of one
 * store, each sorted by name. Every action opens its own entity context, queries the services
 * table and turns each row into a BookingCalendarService through GetService, which adds the
 * store's name and the ids of linked resources and tags. An empty result answers 404 with a short
 * message. Any exception is logged through ErrorHelper and returned as a 500 carrying the
 * exception data.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;

using BRILEVIO.Controllers.HelpClasses;
using BRILEVIO.Entities;
using BRILEVIO.Models;

#endregion

namespace BRILEVIO.Controllers
{
    public class BookingCalendarServicesController : ApiController
    {
        // GET api/bookingcalendarservices
        public HttpResponseMessage Get()
        {
            List<BookingCalendarService> _services = new List<BookingCalendarService>();

            try
            {
                using (FENNENOREntities context = new FENNENOREntities())
                {
                    // The query is deferred, so Any() sends one query to check for rows and the
                    // foreach sends a second one to fetch them in name order.
                    var _bookingcalendarservices = context.bokningskalendertjanster.OrderBy(t => t.namn);
                    if (_bookingcalendarservices.Any())
                    {
                        foreach (var _bookingcalendarservice in _bookingcalendarservices)
                        {
                            // Mapping happens inside the using block, so the context is still open
                            // while GetService reads the related store, resources and tags through
                            // the entity.
                            _services.Add(GetService(_bookingcalendarservice));
                        }

                        return Request.CreateResponse(HttpStatusCode.OK, _services);
                    }

                    // An empty table gives 404 with a text message rather than 200 with an empty
                    // list, so callers must read 404 as no services.
                    return Request.CreateResponse(HttpStatusCode.NotFound, "No services found in database.");
                }
            }
            catch (Exception e) {
                ErrorHelper.SaveExceptionToServer(e);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(e));
            }
		}


		// GET api/bookingcalendarservices/5
		public HttpResponseMessage GetById(int serviceId)
		{
            try
            {
                using (FENNENOREntities context = new FENNENOREntities())
                {
                    // Ids are matched exactly; FirstOrDefault returns null when no row has this
                    // id, which leads to the 404 below.
                    var _bookingcalendarservice = context.bokningskalendertjanster.Where(t => t.id == serviceId).OrderBy(t => t.namn).FirstOrDefault();
                    if (_bookingcalendarservice != null)
                    {
                        var _service = GetService(_bookingcalendarservice);

                        return Request.CreateResponse(HttpStatusCode.OK, _service);
                    }
                    return Request.CreateResponse(HttpStatusCode.NotFound, "Service not found in database.");
                }
            }
            catch (Exception e) {
                ErrorHelper.SaveExceptionToServer(e);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(e));
            }
		}


		// GET api/bookingcalendarservices/GetByStoreId/5
		public HttpResponseMessage GetByStoreId(int storeId)
		{
            List<BookingCalendarService> _services = new List<BookingCalendarService>();

            try
            {
                using (FENNENOREntities context = new FENNENOREntities())
                {
                    // A store with no services and an unknown store id both end in the 404 below,
                    // since this query cannot tell them apart.
                    var _bookingcalendarservices = context.bokningskalendertjanster.Where(t => t.butiksid == storeId).OrderBy(t => t.namn);
                    if (_bookingcalendarservices.Any())
                    {
                        foreach (var _bookingcalendarservice in _bookingcalendarservices)
                        {
                            _services.Add(GetService(_bookingcalendarservice));
                        }
                        return Request.CreateResponse(HttpStatusCode.OK, _services);
                    }
                    return Request.CreateResponse(HttpStatusCode.NotFound, "No services found in database.");
                }
            }
            catch (Exception e) {
                ErrorHelper.SaveExceptionToServer(e);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(e));
            }
		}
		
		private HttpResponseMessage BuildExceptionResponse(Exception e) {
			string error = "***Exception***: " + e.Message;
			var ie = e.InnerException;
			while (ie != null) {
				error += String.Format(" ***InnerExeption***: {0} ", ie.Message);
				ie = ie.InnerException;
			}
			error += " ***StackTrace***: " + e.StackTrace;
			return Request.CreateResponse(HttpStatusCode.InternalServerError, error);
		}

		/// <summary>
		/// Copies one entity row into the API model; a null row yields null, though the callers
		/// here only pass rows taken from query results.
		/// </summary>
		private BookingCalendarService GetService(bokningskalendertjanster bokningskalendertjanster)
		{
			BookingCalendarService _service = null;

            if (bokningskalendertjanster != null)
            {
                _service = new BookingCalendarService();
				_service.Id = bokningskalendertjanster.id;
				_service.StoreId = bokningskalendertjanster.butiksid;
				// The store name comes from the related store record, not from the service row
				// itself.
				_service.StoreName = bokningskalendertjanster.butikregister.namn;
				_service.Name = bokningskalendertjanster.namn;
				_service.Price = bokningskalendertjanster.pris;
				_service.Duration = bokningskalendertjanster.tid;
				_service.Description = bokningskalendertjanster.beskrivning;
                // Only ids are sent, so a service linked to three resources gets a Resources list
                // of three ids.
                _service.Resources = bokningskalendertjanster.bokningskalenderresurser.Select(x => x.id).ToList();
                _service.Tags = bokningskalendertjanster.bokningskalendertaggar.Select(x => x.id).ToList();
            }

            return _service;
		}
	}
}
