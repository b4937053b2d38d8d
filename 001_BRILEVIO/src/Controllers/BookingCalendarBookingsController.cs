/*
 * Serves booking-calendar bookings over Web API. The read endpoints filter
 * bokningskalenderbokningar by user, resource or store, Post creates or updates one booking, two
 * delete endpoints hand the work to BookingHelper, and GetFreeTimeSlots works out open start times
 * for one resource. Each read endpoint takes the same path: build a query ordered by start inside
 * a new FENNENOREntities context, answer 404 with a text message when it is empty, and otherwise
 * map each row through BookingHelper.GetBookings and answer 200 with the list. Status comes from
 * pckassaid (-1, 0 or positive) and borttagen, and "ended" means slut lies before UTC now shifted
 * by the store's TimeZoneOffset in minutes. Actions share no state, and each caught exception is
 * logged through ErrorHelper and returned as a 500 with its data.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRILEVIO.Controllers.HelpClasses;
using BRILEVIO.Entities;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers
{
    /// <summary>
    /// Holds no fields, so each request stands alone; the actions that query open and dispose their
    /// own context inside the using block.
    /// </summary>
    public class BookingCalendarBookingsController : ApiController
    {
        /// <summary>
        /// Returns the user's bookings whose pckassaid is -1 and that are not borttagen. Get leaves
        /// out this same pckassaid value as rejected. No end-time filter applies, so past and
        /// future rows both appear.
        /// </summary>
        public HttpResponseMessage GetRejectedByUserId(int userId)
        {
            try
            {
                using (var db = new FENNENOREntities())
                {
                    var bookings = from b in db.bokningskalenderbokningar
                        where b.anvandareid == userId && b.pckassaid == -1 && b.borttagen == false
                        orderby b.start
                        select b;

                    // Any() sends its own query, and the foreach below runs the query again. Both
                    // must stay inside the using block while the context is still open.
                    if (bookings.Any() == false)
                    {
                        return Request.CreateResponse(HttpStatusCode.NotFound, "User with id " + userId + " has no rejected bookings.");
                    }

                    var bookingsList = new List<BookingCalendarBooking>();

                    foreach (var booking in bookings)
                    {
                        // GetBookings turns each entity row into the BookingCalendarBooking model
                        // that is sent back. The list keeps the query's start order.
                        bookingsList.Add(BookingHelper.GetBookings(booking));
                    }

                    return Request.CreateResponse(HttpStatusCode.OK, bookingsList);
                }
            }
            catch (Exception exception)
            {
                ErrorHelper.SaveExceptionToServer("UserID: " + userId, exception);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(exception));
            }
        }
        
        /// <summary>
        /// Returns the user's bookings that are confirmed (pckassaid positive), not borttagen, and
        /// already ended on the store's clock.
        /// </summary>
        public HttpResponseMessage GetOldByUserId(int userId)
        {
            try
            {
                using (var db = new FENNENOREntities())
                {
                    var now = DateTime.UtcNow;

                    // The time test runs in SQL through EntityFunctions.AddMinutes. The offset is
                    // read per row through resource and then store, and a null offset counts as 0.
                    // Example: offset 60, UTC now 10:00 and slut 10:30 gives 10:30 < 11:00, so the
                    // booking is old.
                    var bookings = from b in db.bokningskalenderbokningar
                                   where b.anvandareid == userId && b.pckassaid > 0 &&
                                         b.slut < EntityFunctions.AddMinutes(now, (int)(b.bokningskalenderresurser.butikregister.TimeZoneOffset ?? 0)) &&
                                         b.borttagen == false
                                   orderby b.start
                                   select b;

                    if (bookings.Any() == false)
                    {
                        return Request.CreateResponse(HttpStatusCode.NotFound, "User with id " + userId + " has no expired bookings.");
                    }

                    var bookingsList = new List<BookingCalendarBooking>();

                    foreach (var booking in bookings)
                    {
                        bookingsList.Add(BookingHelper.GetBookings(booking));
                    }

                    return Request.CreateResponse(HttpStatusCode.OK, bookingsList);
                }
            }
            catch (Exception exception)
            {
                ErrorHelper.SaveExceptionToServer("UserID: +" + userId, exception);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(exception));
            }
        }

        /// <summary>
        /// Returns every soft-deleted booking of the user, whatever its pckassaid or end time.
        /// </summary>
        public HttpResponseMessage GetDeletedByUserId(int userId)
        {
            try
            {
                using (var db = new FENNENOREntities())
                {
                    var bookings = from b in db.bokningskalenderbokningar
                                   where b.anvandareid == userId && b.borttagen
                                   orderby b.start
                                   select b;

                    if (bookings.Any() == false)
                    {
                        return Request.CreateResponse(HttpStatusCode.NotFound, "User with id " + userId + " has no deleted bookings.");
                    }

                    var bookingsList = new List<BookingCalendarBooking>();

                    foreach (var booking in bookings)
                    {
                        bookingsList.Add(BookingHelper.GetBookings(booking));
                    }

                    return Request.CreateResponse(HttpStatusCode.OK, bookingsList);
                }
            }
            catch (Exception exception)
            {
                ErrorHelper.SaveExceptionToServer("UserID: " + userId, exception);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(exception));
            }
        }

        /// <summary>
        /// Has no borttagen, pckassaid or time filter, so deleted and rejected rows for the
        /// resource are listed too. The empty check is inverted compared with the other actions,
        /// but the responses are the same.
        /// </summary>
        public HttpResponseMessage GetByResourceId(int resourceId)
        {
            try
            {
                using (var spaDataEntities = new FENNENOREntities())
                {
                    var spaDataFromResourceId = from b in spaDataEntities.bokningskalenderbokningar
                                                where b.resursid == resourceId
                                                orderby b.start
                                                select b;

                    if (spaDataFromResourceId.Any())
                    {
                        List<BookingCalendarBooking> bookings = new List<BookingCalendarBooking>();
                        foreach (var spaData in spaDataFromResourceId)
                        {
                            bookings.Add(BookingHelper.GetBookings(spaData));
                        }

                        return Request.CreateResponse(HttpStatusCode.OK, bookings);
                    }
                    
                    return Request.CreateResponse(HttpStatusCode.NotFound, "Resource with id " + resourceId + " currently has no bookings.");
                }
            }
            catch (Exception exception)
            {
                ErrorHelper.SaveExceptionToServer("ResourceID: " + resourceId, exception);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(exception));
            }
        }

        /// <summary>
        /// Returns the resource's bookings with pckassaid 0 that are not borttagen. No time filter
        /// applies, so unconfirmed bookings that have already ended are included.
        /// </summary>
        public HttpResponseMessage GetUnConfirmedByResourceId(int resourceId)
        {
            try
            {
                using (var db = new FENNENOREntities())
                {
                    var bookings = from b in db.bokningskalenderbokningar
                                   where b.resursid == resourceId && b.pckassaid == 0 && b.borttagen == false
                                   orderby b.start
                                   select b;

                    if (bookings.Any() == false)
                    {
                        return Request.CreateResponse(HttpStatusCode.NotFound, "Resource with id " + resourceId + " has no unconfirmed bookings.");
                    }

                    var bookingsList = new List<BookingCalendarBooking>();

                    foreach (var booking in bookings)
                    {
                        bookingsList.Add(BookingHelper.GetBookings(booking));
                    }

                    return Request.CreateResponse(HttpStatusCode.OK, bookingsList);
                }
            }
            catch (Exception exception)
            {
                ErrorHelper.SaveExceptionToServer("ResourceID: " + resourceId, exception);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(exception));
            }
        }

        /// <summary>
        /// Returns the resource's confirmed bookings that have not yet ended on the store's clock.
        /// </summary>
        public HttpResponseMessage GetConfirmedByResourceId(int resourceId)
        {
            try
            {
                using (var db = new FENNENOREntities())
                {
                    var now = DateTime.UtcNow;

                    // Uses a strict > here and a strict < in the old queries. A booking whose slut
                    // equals the shifted now is therefore neither confirmed nor old at that
                    // moment.
                    var bookings = from b in db.bokningskalenderbokningar
                                   where b.resursid == resourceId && b.pckassaid > 0 &&
                                         b.slut > EntityFunctions.AddMinutes(now, (int)(b.bokningskalenderresurser.butikregister.TimeZoneOffset ?? 0)) &&
                                         b.borttagen == false
                                   orderby b.start
                                   select b;

                    if (bookings.Any() == false)
                    {
                        return Request.CreateResponse(HttpStatusCode.NotFound, "Resource with id " + resourceId + " has no confirmed bookings.");
                    }

                    var bookingsList = new List<BookingCalendarBooking>();

                    foreach (var booking in bookings)
                    {
                        bookingsList.Add(BookingHelper.GetBookings(booking));
                    }

                    return Request.CreateResponse(HttpStatusCode.OK, bookingsList);
                }
            }
            catch (Exception exception)
            {
                ErrorHelper.SaveExceptionToServer("ResourceID: " + resourceId, exception);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(exception));
            }
        }

        /// <summary>
        /// Returns the resource's bookings with pckassaid -1 that are not borttagen, at any time.
        /// </summary>
        public HttpResponseMessage GetRejectedByResourceId(int resourceId)
        {
            try
            {
                using (var db = new FENNENOREntities())
                {
                    var bookings = from b in db.bokningskalenderbokningar
                                   where b.resursid == resourceId && b.pckassaid == -1 && b.borttagen == false
                                   orderby b.start
                                   select b;

                    if (bookings.Any() == false)
                    {
                        return Request.CreateResponse(HttpStatusCode.NotFound, "Resource with id " + resourceId + " has no rejected bookings.");
                    }

                    var bookingsList = new List<BookingCalendarBooking>();

                    foreach (var booking in bookings)
                    {
                        bookingsList.Add(BookingHelper.GetBookings(booking));
                    }

                    return Request.CreateResponse(HttpStatusCode.OK, bookingsList);
                }
            }
            catch (Exception exception)
            {
                ErrorHelper.SaveExceptionToServer("ResourceID: " + resourceId, exception);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(exception));
            }
        }

        /// <summary>
        /// Returns the resource's confirmed, not deleted bookings whose slut is before the shifted
        /// now. This is the per-resource twin of GetOldByUserId.
        /// </summary>
        public HttpResponseMessage GetOldByResourceId(int resourceId)
        {
            try
            {
                using (var db = new FENNENOREntities())
                {
                    var now = DateTime.UtcNow;

                    var bookings = from b in db.bokningskalenderbokningar
                                   where b.resursid == resourceId && b.pckassaid > 0 &&
                                         b.slut < EntityFunctions.AddMinutes(now, (int)(b.bokningskalenderresurser.butikregister.TimeZoneOffset ?? 0)) &&
                                         b.borttagen == false
                                   orderby b.start
                                   select b;

                    if (bookings.Any() == false)
                    {
                        return Request.CreateResponse(HttpStatusCode.NotFound, "Resource with id " + resourceId + " has no expired bookings.");
                    }

                    var bookingsList = new List<BookingCalendarBooking>();

                    foreach (var booking in bookings)
                    {
                        bookingsList.Add(BookingHelper.GetBookings(booking));
                    }

                    return Request.CreateResponse(HttpStatusCode.OK, bookingsList);
                }
            }
            catch (Exception exception)
            {
                ErrorHelper.SaveExceptionToServer("ResourceID: +" + resourceId, exception);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(exception));
            }
        }

        /// <summary>
        /// Returns the resource's soft-deleted bookings, whatever their pckassaid or end time.
        /// </summary>
        public HttpResponseMessage GetDeletedByResourceId(int resourceId)
        {
            try
            {
                using (var db = new FENNENOREntities())
                {
                    var bookings = from b in db.bokningskalenderbokningar
                                   where b.resursid == resourceId && b.borttagen
                                   orderby b.start
                                   select b;

                    if (bookings.Any() == false)
                    {
                        return Request.CreateResponse(HttpStatusCode.NotFound, "Resource with id " + resourceId + " has no deleted bookings.");
                    }

                    var bookingsList = new List<BookingCalendarBooking>();

                    foreach (var booking in bookings)
                    {
                        bookingsList.Add(BookingHelper.GetBookings(booking));
                    }

                    return Request.CreateResponse(HttpStatusCode.OK, bookingsList);
                }

            }
            catch (Exception exception)
            {
                ErrorHelper.SaveExceptionToServer("ResourceID: " + resourceId, exception);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(exception));
            }
        }

        /// <summary>
        /// Returns confirmed, not deleted, not yet ended bookings across every resource and store.
        /// Each row is compared with its own store's offset.
        /// </summary>
        public HttpResponseMessage GetAllConfirmed()
        {
            try
            {
                using (var db = new FENNENOREntities())
                {
                    var now = DateTime.UtcNow;

                    var bookings = from b in db.bokningskalenderbokningar
                                   where b.slut > EntityFunctions.AddMinutes(now, (int)(b.bokningskalenderresurser.butikregister.TimeZoneOffset ?? 0)) &&
                                         b.pckassaid > 0 && b.borttagen == false
                                   orderby b.start
                                   select b;
                    if (bookings.Any())
                    {
                        var bookingsList = new List<BookingCalendarBooking>();

                        foreach (var booking in bookings)
                        {
                            bookingsList.Add(BookingHelper.GetBookings(booking));
                        }

                        return Request.CreateResponse(HttpStatusCode.OK, bookingsList);
                    }
                    return Request.CreateResponse(HttpStatusCode.NotFound, "No confirmed bookings found in the database.");
                }
            }
            catch (Exception exception)
            {
                // No id is in scope here, so only the exception is logged.
                ErrorHelper.SaveExceptionToServer(exception);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(exception));
            }
        }

        /// <summary>
        /// The store's bookings made in the web office that have not ended, for the till: the
        /// unconfirmed ones to add, the confirmed and the removed ones to update. Rejected
        /// bookings are left out. It answers 404 when there are none.
        /// </summary>
        public HttpResponseMessage Get(int storeId)
        {
            try
            {
                using (var db = new FENNENOREntities())
                {
                    var now = DateTime.UtcNow;

                    // The store is matched through the resource's butiksid. Only rows with
                    // skapadiweboffice set pass, and the end test uses the same strict > as the
                    // confirmed queries.
                    var bookings = from b in db.bokningskalenderbokningar
                                   where b.bokningskalenderresurser.butiksid == storeId && b.skapadiweboffice == true && b.pckassaid != -1 &&
                                         b.slut > EntityFunctions.AddMinutes(now, (int)(b.bokningskalenderresurser.butikregister.TimeZoneOffset ?? 0))
                                   orderby b.start
                                   select b;

                    if (bookings.Any() == false)
                    {
                        return Request.CreateResponse(HttpStatusCode.NotFound, "Store with id " + storeId + " has no web bookings.");
                    }

                    var bookingsList = new List<BookingCalendarBooking>();

                    foreach (var booking in bookings)
                    {
                        bookingsList.Add(BookingHelper.GetBookings(booking));
                    }

                    return Request.CreateResponse(HttpStatusCode.OK, bookingsList);
                }
            }
            catch (Exception exception)
            {
                // This overload gets the store id directly rather than a text tag.
                ErrorHelper.SaveExceptionToServer(exception, storeId);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(exception));
            }
        }

        /// <summary>
        /// Picks one of three paths. A positive Id updates an existing row. Otherwise a positive
        /// WellaVexId creates or updates the row keyed by it. Otherwise the booking is new, and its
        /// note and end time are built from its services.
        /// </summary>
        public HttpResponseMessage Post(BookingCalendarBooking booking)
        {
            try
            {
                // A null body gets 204 NoContent with a message body, not 400.
                if (booking == null)
                {
                    return Request.CreateResponse(HttpStatusCode.NoContent,"Parameter is null");
                }
                using (var db = new FENNENOREntities())
                {
                    // Runs before any branch, so it is reached for updates as well as for new
                    // bookings.
                    TimeZoneHelper.CalculateTimeZoneOffset(db, booking.StoreId, booking.StartTime);

                    //Just update if we already have a booking with this Id
                    if (booking.Id > 0)
                    {
                        // Only the Id decides the match; StoreId is not checked on this path.
                        var spaData = db.bokningskalenderbokningar.Where(b => b.id == booking.Id).FirstOrDefault();
                        // A row that exists but is borttagen is treated as missing and gets the
                        // same 404.
                        if (spaData != null && spaData.borttagen == false)
                        {
                            return BookingHelper.UpdateBooking(booking,spaData, db);
                            
                        }
                        else
                        {
                            return Request.CreateResponse(HttpStatusCode.NotFound, "Booking with id=" + booking.Id
                                                                                    + " could not be found in database");
                        }
                    }

                    // Reached only when Id is not positive. The lookup matches pckassaid to
                    // WellaVexId within the booking's store, and it does not filter borttagen, so
                    // a deleted row with that pckassaid is updated, not recreated.
                    if (booking.WellaVexId > 0)
                    {
                        var queryBooked = db.bokningskalenderbokningar.Where(b => b.pckassaid == booking.WellaVexId && b.bokningskalenderresurser.butiksid == booking.StoreId).FirstOrDefault();

                        if (queryBooked == null)
                        {
                            return BookingHelper.CreateNewBooking(booking, db, Request);
                        }
                        else
                        {
                            return BookingHelper.UpdateBooking(booking, queryBooked, db);
                        }

                    }

                    //First time booking
                    var serviceIds = booking.Services.Select(x => x.Id);
                    // Only services of the booking's own store count; unknown ids or ids from
                    // another store are dropped without an error. A null Services list makes the
                    // Select above throw, which ends in the 500 branch.
                    var bookedServices = from tjanst in db.bokningskalendertjanster
                        where serviceIds.Contains(tjanst.id) && tjanst.butiksid == booking.StoreId
                        select tjanst;

                    //Get Name and time from services
                    var servicesName = "";
                    var timeTotal = 0;
                    var servicesTotalCost = 0.0M;

                    // No orderby is set, so names are joined in whatever order the database
                    // returns the services.
                    foreach (var bookedService in bookedServices)
                    {
                        servicesName += bookedService.namn + " ## ";
                        timeTotal += bookedService.tid;
                        servicesTotalCost += bookedService.pris;
                    }

                    // Example: services "Cut" (30 min, 200) and "Wash" (15 min, 100) give "Cut ##
                    // Wash ##  300". The trailing separator and the format's space leave two
                    // spaces before the total.
                    booking.Note = string.Format("{0} {1}", servicesName, servicesTotalCost);

                    // With no matching services timeTotal stays 0, so EndTime equals StartTime.
                    booking.EndTime = booking.StartTime.AddMinutes(timeTotal);

                    return BookingHelper.CreateNewBooking(booking, db, Request);

                }
            }
            catch (Exception exception)
            {
                // booking is non-null here, because the null case returns before anything that can
                // throw.
                ErrorHelper.SaveExceptionToServer("BookingID: " + booking.Id, exception);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(exception));
            }
        }
        
        /// <summary>
        /// Hands the whole delete to BookingHelper.DeleteWebOfficeBooking and passes its response
        /// through unchanged. The 500 path only covers exceptions that escape it.
        /// </summary>
        [HttpDelete]
        public HttpResponseMessage Delete(int id)
        {
            try
            {
                var result = BookingHelper.DeleteWebOfficeBooking(id);

                return result;
            }
            catch (Exception exception)
            {
                ErrorHelper.SaveExceptionToServer("DeleteWebOfficeBooking | BookingID: " + id, exception);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(exception));
            }
        }

        /// <summary>
        /// Removal is keyed by the pair of WellaVexId and store id and is done entirely by
        /// BookingHelper.DeleteWellaVexBooking.
        /// </summary>
        public HttpResponseMessage RemoveBookingByWellaVexId(int WellaVexId, int storeId)
        {
            try
            {
                return BookingHelper.DeleteWellaVexBooking(WellaVexId, storeId);
            }
            catch (Exception exception)
            {
                ErrorHelper.SaveExceptionToServer("RemoveBookingByWellaVexId | WellaVexID: " + WellaVexId, exception);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(exception));
            }
        }

        /// <summary>
        /// Walks each schedule row that covers the requested date in steps, and keeps every window
        /// as long as the services' total time that no live booking on the resource overlaps. When
        /// nothing is found it still returns one placeholder entry.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage GetFreeTimeSlots(BookingCalendarFreeTimeSlots bookingCalendarFreeTimeSlots)
        {
            try
            {
                // The request must be non-null and must carry at least one service id; otherwise
                // the action falls through to the 404 at the end.
                if (bookingCalendarFreeTimeSlots != null && bookingCalendarFreeTimeSlots.ServiceIds != null && bookingCalendarFreeTimeSlots.ServiceIds.Count() > 0)
                {
                    var listBookings = new List<BookingCalendarBooking>();
                    // Stays MinValue when ResourceId is 0. In that case no slots are searched, and
                    // the placeholder carries MinValue as its start.
                    DateTime storeDateTime = DateTime.MinValue;

                    using (var db = new FENNENOREntities())
                    {
                        //Calculate the time that we need based on the Id:s provided
                        var bookingDateTime = bookingCalendarFreeTimeSlots.DateTime;
                        // The cast to int? makes Sum return null instead of throwing on an empty
                        // set, which becomes 0. Services are not limited to one store here.
                        // Example: ids for 30 and 15 minute services give 45.
                        var totalServiceCalculatedTime = db.bokningskalendertjanster.Where(t => bookingCalendarFreeTimeSlots.ServiceIds.Contains(t.id)).Select(t => (int?)t.tid).Sum() ?? 0;

                        // A ResourceId of 0 skips the whole search, and the response is the
                        // placeholder entry only.
                        if (bookingCalendarFreeTimeSlots.ResourceId != 0)
                        {
                            //Get resource info
                            var resource = db.bokningskalenderresurser.Where(r => r.id == bookingCalendarFreeTimeSlots.ResourceId).FirstOrDefault();
                            if (resource == null)
                            {
                                return Request.CreateResponse(HttpStatusCode.NotFound, "Resource not found");
                            }

                            var timeZoneOffset = TimeZoneHelper.CalculateTimeZoneOffset(db, resource.butiksid, bookingDateTime);
                            // Every later time, including the schedule bounds and the lead-time
                            // cutoff, is on this shifted clock. Example: a request at 08:00 with
                            // offset 120 gives 10:00.
                            storeDateTime = bookingDateTime.AddMinutes(timeZoneOffset);

                            //Get correct resource row based on the provided date
                            var resourceSchemas =
                                resource.bokningskalenderresurser_schema.Where(
                                    x => storeDateTime.Date >= x.startdatum && storeDateTime.Date <= x.slutdatum);

                            // With no schedule row for the date, or a total time of 0, the loop is
                            // skipped. A 0 duration would otherwise never move startTime forward.
                            if (resourceSchemas.Any() && totalServiceCalculatedTime > 0)
                            {
                                // Each matching row is walked on its own, so two rows covering the
                                // same date each add their own slots.
                                foreach (var schema in resourceSchemas)
                                {
                                    if (schema != null)
                                    {
                                        //Get starttime
                                        var hour = 0;
                                        var minute = 0;
                                        if (schema.starttid != null)
                                        {
                                            // The text is read as "hour:minute". A value without a
                                            // colon or with non-numeric parts throws and ends in
                                            // the 500 branch; a null value means midnight.
                                            var parseStarttid = schema.starttid.Split(':');
                                            hour = int.Parse(parseStarttid[0]);
                                            minute = int.Parse(parseStarttid[1]);
                                        }
                                        // Only the date is taken from storeDateTime; the time of
                                        // day comes from the schedule row.
                                        var resourceStartTime = new DateTime(storeDateTime.Year, storeDateTime.Month, storeDateTime.Day, hour, minute, 00, DateTimeKind.Utc);

                                        //Get endtime
                                        var endHour = 0;
                                        var endMinute = 0;
                                        if (schema.sluttid != null)
                                        {
                                            var parseSluttid = schema.sluttid.Split(':');
                                            endHour = int.Parse(parseSluttid[0]);
                                            endMinute = int.Parse(parseSluttid[1]);
                                        }
                                        var resourceEndTime = new DateTime(storeDateTime.Year, storeDateTime.Month, storeDateTime.Day, endHour, endMinute, 00, DateTimeKind.Utc);
                                        //Add 1 day to the endtimedate if our start time comes after the end time
                                        //This makes the starttime larger than the endtime, and in turn is not able to create a schema for that date.
                                        if (resourceStartTime > resourceEndTime)
                                        {
                                            // Example: start 22:00 and end 02:00 moves the end to
                                            // 02:00 the next day, so the window is four hours.
                                            resourceEndTime = resourceEndTime.AddDays(1);
                                        }
                                        DateTime startTime = resourceStartTime;
                                        // The first candidate starts right at the schedule start.
                                        DateTime endTime = startTime.AddMinutes(totalServiceCalculatedTime);

                                        //Run this forloop until we found all possible start&end-times
                                        while (endTime <= resourceEndTime)
                                        {
                                            // Skips starts that fall before now on the store clock
                                            // plus bokasenasttimmar hours, with null meaning no
                                            // lead time. Example: UTC now 08:00, offset 120 and 2
                                            // hours put the cutoff at 12:00.
                                            if (startTime < DateTime.UtcNow.AddMinutes(timeZoneOffset).AddHours(resource.bokasenasttimmar ?? 0))
                                            {
                                                // The step is 15 minutes, or the whole duration when
                                                // that is shorter. Example: a 10-minute service
                                                // steps by 10 and a 45-minute one by 15.
                                                startTime = startTime.AddMinutes(totalServiceCalculatedTime > 15
                                                    ? 15
                                                    : totalServiceCalculatedTime);
                                                endTime = startTime.AddMinutes(totalServiceCalculatedTime);
                                                continue;
                                            }



                                            // A live booking (not borttagen, pckassaid not -1)
                                            // blocks the window if it starts inside it, ends
                                            // inside it, or covers it. The inner bounds are
                                            // strict, so a booking ending exactly at startTime
                                            // leaves the slot free.
                                            var bookings = db.bokningskalenderbokningar.Where(b => ((b.start > startTime && b.start < endTime) ||
                                                                       (b.slut > startTime && b.slut < endTime) ||
                                                                       (b.start <= startTime && b.slut >= endTime)) &&
                                                                                        (b.resursid == bookingCalendarFreeTimeSlots.ResourceId) &&
                                                                                        b.borttagen==false && b.pckassaid != -1).FirstOrDefault();

                                            //If it we get a result the time is busy else we found the correct time
                                            if (bookings == null)
                                            {
                                                // Asks BookingHelper whether this start falls too
                                                // close for cancelling, using the same offset and
                                                // the resource's avbokasenasttimmar.
                                                var isNotCanncellable = BookingHelper.IsNotCancellable(timeZoneOffset, startTime, resource.avbokasenasttimmar);

                                                // Times are on the shifted store clock and are only
                                                // labelled Utc; no conversion happens here.
                                                listBookings.Add(new BookingCalendarBooking { StartTime = DateTime.SpecifyKind(startTime, DateTimeKind.Utc), EndTime = DateTime.SpecifyKind(endTime, DateTimeKind.Utc), IsNotCancellable = isNotCanncellable });

                                                startTime = startTime.AddMinutes(totalServiceCalculatedTime > 15 ? 15 : totalServiceCalculatedTime);
                                            }
                                            else
                                            {
                                                // Jumps past the blocking booking. FirstOrDefault
                                                // has no order, so with several overlaps the next
                                                // pass may find another and jump again. Example:
                                                // schedule 09:00–12:00, 60 minutes, booking
                                                // 10:00–11:00 gives slots at 09:00 and 11:00 only.
                                                startTime = bookings.slut;
                                            }
                                            // The loop condition then stops once this new end
                                            // would pass the schedule end.
                                            endTime = startTime.AddMinutes(totalServiceCalculatedTime);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    //Make sure we always have something to show for the client.
                    if (listBookings.Any() == false)
                    {
                        // Ensures the client always gets at least one entry. EndTime MinValue
                        // marks it as a placeholder rather than a free slot.
                        listBookings.Add(new BookingCalendarBooking { StartTime = DateTime.SpecifyKind(storeDateTime, DateTimeKind.Utc), EndTime = DateTime.MinValue });
                    }
                    return Request.CreateResponse(HttpStatusCode.OK, listBookings);
                }

                // Reached only when the request or its service ids are missing.
                return Request.CreateResponse(HttpStatusCode.NotFound, "Parameter is null, or no service ids were found");

            }
            catch (Exception exception)
            {
                ErrorHelper.SaveExceptionToServer(exception);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(exception));
            }
        }
    }
}
