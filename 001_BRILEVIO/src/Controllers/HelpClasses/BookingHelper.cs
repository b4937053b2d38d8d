/*
 * Reads, creates, updates and cancels booking-calendar bookings, and searches a resource's
 * schedule for free time slots. Incoming API models are matched to entity rows through a
 * FENNENOREntities context and saved before any mail goes out through EmailHelper. Methods that
 * take a context use the caller's, and the others open and dispose their own. The three slot
 * searches share one approach. ConstructDateTime joins a schedule's "HH:mm" strings to a date as
 * store-local time tagged Utc. The store's current time is UtcNow plus the offset in minutes from
 * TimeZoneHelper. CheckIfDoubleBooking rejects overlaps, and IsNotCancellable marks slots already
 * inside the cancellation window.
 */
using BRILEVIO.Entities;
using BRILEVIO.Enums;
using BRILEVIO.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;

namespace BRILEVIO.Controllers.HelpClasses
{
    /// <summary>
    /// Holds only static helpers, so no state is kept between calls apart from the database rows
    /// they read and write.
    /// </summary>
    public class BookingHelper
    {
        /// <summary>
        /// Builds the API model from one stored booking, with its account, resource and linked
        /// services. The resource navigation is read without a check, so the booking is expected to
        /// have one. Its store id also becomes the booking's StoreId.
        /// </summary>
        public static BookingCalendarBooking GetBookings(bokningskalenderbokningar bokning)
        {
            // The user object is always created, so the result's User is never null. A booking
            // with no linked account gets a user whose fields keep their defaults.
            var user = new BookingCalendarUser();
            if (bokning.bokningskalenderanvandare != null)
            {
                user.Id = bokning.bokningskalenderanvandare.id;
                user.CustomerNo = bokning.bokningskalenderanvandare.kundnr;
                user.Firstname = bokning.bokningskalenderanvandare.fornamn;
                user.Lastname = bokning.bokningskalenderanvandare.efternamn;
                user.Telephone = bokning.bokningskalenderanvandare.telefonnummer;
                user.Email = bokning.bokningskalenderanvandare.epost;
                user.Username = bokning.bokningskalenderanvandare.anvandarnamn;
            }
            // Only identity and naming fields are copied. Mail settings and deadlines on the
            // resource row are not carried into the model.
            var resource = new BookingCalendarResource
            {
                Id = bokning.bokningskalenderresurser.id,
                WellaVexId = bokning.bokningskalenderresurser.pckassaid,
                StoreId = bokning.bokningskalenderresurser.butiksid,
                FullName = bokning.bokningskalenderresurser.namn,
                DisplayName = bokning.bokningskalenderresurser.visningsnamn,
            };
            // Every linked service is copied with its price and its duration in minutes (tid). A
            // booking with no services gives an empty list, not null.
            var services = new List<BookingCalendarService>();
            foreach (var service in bokning.bokningskalendertjanster)
            {
                services.Add(new BookingCalendarService
                {
                    Id = service.id,
                    StoreId = service.butiksid,
                    Name = service.namn,
                    Price = service.pris,
                    Duration = service.tid,
                    Description = service.beskrivning
                });
            }
            // SpecifyKind relabels the times without converting them, so a stored 09:00 stays
            // 09:00 and is only tagged Utc. A null contact or note becomes "", other values are
            // trimmed, and a null web-office flag reads as false.
            return new BookingCalendarBooking
            {
                Id = bokning.id,
                WellaVexId = bokning.pckassaid,
                StoreId = bokning.bokningskalenderresurser.butiksid,
                CustomerNo = bokning.kundnr,
                User = user,
                Resource = resource,
                Services = services,
                StartTime = DateTime.SpecifyKind(bokning.start, DateTimeKind.Utc),
                EndTime = DateTime.SpecifyKind(bokning.slut, DateTimeKind.Utc),
                Contact = bokning.kontakt == null ? "" : bokning.kontakt.Trim(),
                Note = bokning.notering == null ? "": bokning.notering.Trim(),
                IsCreatedInWebOffice = bokning.skapadiweboffice ?? false,
                IsRemoved = bokning.borttagen
            };
        }

        /// <summary>
        /// Writes an incoming model onto an existing row that the caller loaded from hk, saves it,
        /// may send one mail, and always answers 204. The resource is found by till id and store,
        /// and is created when missing. A till id of -1 only stores that id. Any other id
        /// overwrites the booking's fields from the model.
        /// </summary>
        public static HttpResponseMessage UpdateBooking(BookingCalendarBooking booking, bokningskalenderbokningar bokning, FENNENOREntities hk)
        {
            // created is set only for a booking's first till id, and notConfirmed only for -1.
            // bokningsBruk holds the row's stored account when that is the source of the user id,
            // so the mail can reach the customer when the model brings no user.
            var created = false;
            var notConfirmed = false;
            bokningskalenderanvandare bokningsBruk = null;
            // The lookup pairs the resource's till id with booking.StoreId. When no row matches,
            // the store written on the new row is taken from booking.Resource.StoreId.
            var resource = hk.bokningskalenderresurser.Where(r => r.pckassaid == booking.Resource.WellaVexId && r.butiksid == booking.StoreId).FirstOrDefault();
            if (resource == null)
            {
                // A resource first seen here gets its full name as both names, the example mail
                // texts for all four mail types, and is not removed.
                resource = new bokningskalenderresurser
                {
                    pckassaid = booking.Resource.WellaVexId,
                    butiksid = booking.Resource.StoreId,
                    namn = booking.Resource.FullName,
                    visningsnamn = booking.Resource.FullName,
                    emailamnebokning = BookingCalendarEmailExamples.EmailSubjectUnConfirmed,
                    emailtextbokning = BookingCalendarEmailExamples.EmailBodyUnConfirmed,
                    emailamnebekrafta = BookingCalendarEmailExamples.EmailSubjectConfirmed,
                    emailtextbekrafta = BookingCalendarEmailExamples.EmailBodyConfirmed,
                    emailamneavvisa = BookingCalendarEmailExamples.EmailSubjectRejected,
                    emailtextavvisa = BookingCalendarEmailExamples.EmailBodyRejected,
                    emailamneavboka = BookingCalendarEmailExamples.EmailSubjectDeleted,
                    emailtextavboka = BookingCalendarEmailExamples.EmailBodyDeleted,
                    borttagen = false
                };
                hk.bokningskalenderresurser.Add(resource);
                // Saved at once so the new resource has its generated id before bokning.resursid
                // is set from it below.
                hk.SaveChanges();
            }
                
            // A WellaVexId of -1 marks a rejected booking. Only the id is stored, and every other
            // field is left untouched.
            if (booking.WellaVexId == -1)
            {
                bokning.pckassaid = booking.WellaVexId;
                notConfirmed = true;
            }
            else
            {
                // For example, a row with till id 0 receiving 57 sets created. A row already
                // holding 57 and receiving 57 again does not, so the confirm mail goes out once
                // per first assignment.
                if (bokning.pckassaid == 0 && booking.WellaVexId > 0) 
                {
                    created = true;
                }
                // The customer number is taken from the booking first, then from its user. It
                // stays empty when neither has one, and that empty value is then stored.
                var customerNo = "";
                if (!string.IsNullOrEmpty(booking.CustomerNo))
                {
                    customerNo = booking.CustomerNo;
                }
                else if (booking.User != null && !string.IsNullOrEmpty(booking.User.CustomerNo))
                {
                    customerNo = booking.User.CustomerNo;
                }
                // The user id is chosen in this order. First the posted user's positive id, then
                // the row's existing positive link (whose account is kept for mail), then an
                // account found by customer number. If none applies it stays null, and storing it
                // clears any earlier link.
                int? userId = null;
                if (booking.User != null && booking.User.Id > 0)
                {
                    userId = booking.User.Id;
                } else if (bokning.anvandareid.HasValue && bokning.anvandareid > 0 && bokning.anvandareid != -1)
                {
                    userId = bokning.anvandareid ?? -1;
                    bokningsBruk = bokning.bokningskalenderanvandare;
                }
                else if(customerNo != "")
                {
                    var bookingUser = hk.bokningskalenderanvandare.FirstOrDefault(a => a.kundnr == customerNo);
                    if (bookingUser != null)
                    {
                        userId = bookingUser.id;
                    }
                }

                // Every listed field is replaced from the model, even when the model's value is
                // null. Linked services and the web-office flag are not touched.
                bokning.pckassaid = booking.WellaVexId;
                bokning.anvandareid = userId;
                bokning.resursid = resource.id;
                bokning.kundnr = customerNo;
                bokning.slut = booking.EndTime;
                bokning.start = booking.StartTime;
                bokning.kontakt = booking.Contact;
                bokning.notering = booking.Note;
                // The removal flag can only be set here, never cleared. A model with IsRemoved
                // false leaves an already removed booking removed.
                if (booking.IsRemoved) 
                {
                    bokning.borttagen = booking.IsRemoved;
                }
            }
            // Saved before any mail is considered. In the -1 branch this stores only the new till
            // id, plus a new resource if one was created above.
            hk.SaveChanges();
            // A mail needs a resource address, a booking that counts as made in the web office,
            // and a customer. The stored flag decides when it is set, else the model's flag. A
            // rejection mail goes for -1 and a confirmation for a first till id. Other updates
            // send none.
            if (!string.IsNullOrEmpty(resource.emailadress))
            {
                if(bokning.skapadiweboffice ?? booking.IsCreatedInWebOffice)
                {
                    if (booking.User != null || bokningsBruk != null)
                    {
                        if (notConfirmed)
                        {
                            EmailHelper.SendEmailBooking(resource, booking, bokningsBruk, BookingEmailType.Rejecct);
                        }
                        else if (created)
                        {
                            EmailHelper.SendEmailBooking(resource, booking, bokningsBruk, BookingEmailType.Confirm);
                        }
                    }
                }
            }
            return new HttpResponseMessage(HttpStatusCode.NoContent);
        }

        /// <summary>
        /// Stores a new booking and answers 201 with it and its new id. A web booking (WellaVexId
        /// 0) names its resource by id, one from the till names the store's resource by the till's
        /// id; an unknown resource answers 404. The customer is the incoming user, else the account
        /// with the customer number. A booking made in the web office mails the customer that it
        /// was received.
        /// </summary>
        public static HttpResponseMessage CreateNewBooking(BookingCalendarBooking booking, FENNENOREntities hk, HttpRequestMessage request)
        {
            // A positive resource id selects that row directly, whatever store it belongs to.
            // Otherwise the till's resource id and the booking's store select it. For example,
            // Resource.Id 12 loads row 12, while Resource.Id 0 with WellaVexId 4 and StoreId 7
            // loads the store-7 resource with till id 4.
            var resource = booking.Resource.Id > 0
                ? hk.bokningskalenderresurser.Where(r => r.id == booking.Resource.Id).FirstOrDefault()
                : hk.bokningskalenderresurser.Where(r => r.pckassaid == booking.Resource.WellaVexId && r.butiksid == booking.StoreId).FirstOrDefault();
            if (resource == null)
            {
                return request.CreateResponse(HttpStatusCode.NotFound, "Resource not found");
            }

            // The same precedence as in UpdateBooking applies: the booking's customer number, then
            // its user's, else empty.
            var customerNo = "";
            if (!string.IsNullOrEmpty(booking.CustomerNo))
            {
                customerNo = booking.CustomerNo;
            }
            else if (booking.User != null && !string.IsNullOrEmpty(booking.User.CustomerNo))
            {
                customerNo = booking.User.CustomerNo;
            }

            // A positive user id is looked up by id only. If no account has that id, user stays
            // null and the customer number is not tried as a fallback.
            bokningskalenderanvandare user = null;
            if (booking.User != null && booking.User.Id > 0)
            {
                user = hk.bokningskalenderanvandare.Where(a => a.id == booking.User.Id).FirstOrDefault();
            }
            else if (customerNo != "")
            {
                user = hk.bokningskalenderanvandare.Where(a => a.kundnr == customerNo).FirstOrDefault();
            }

            // The new row is never removed and is stamped with the creation time in UTC. Its start
            // and end are stored exactly as posted.
            var bokning = new bokningskalenderbokningar
            {
                pckassaid = booking.WellaVexId,
                anvandareid = user == null ? (int?)null : user.id,
                resursid = resource.id,
                kundnr = customerNo,
                start = booking.StartTime,
                slut = booking.EndTime,
                kontakt = booking.Contact,
                notering = booking.Note,
                skapadiweboffice = booking.IsCreatedInWebOffice,
                borttagen = false,
                skapadDatumUTC = DateTime.UtcNow
            };
            // Services are attached from the database by id. Unknown ids match nothing and are
            // skipped, and an id repeated in the request still links its row once. A null list
            // attaches none.
            if (booking.Services != null)
            {
                var serviceIds = booking.Services.Select(s => s.Id).ToList();
                foreach (var tjanst in hk.bokningskalendertjanster.Where(t => serviceIds.Contains(t.id)))
                {
                    bokning.bokningskalendertjanster.Add(tjanst);
                }
            }
            hk.bokningskalenderbokningar.Add(bokning);
            // SaveChanges fills in the generated id, which is copied back so the 201 response
            // shows the stored booking's id.
            hk.SaveChanges();

            booking.Id = bokning.id;

            if (!string.IsNullOrEmpty(resource.emailadress) && booking.IsCreatedInWebOffice && (booking.User != null || user != null))
            {
                // The mail reads the customer from booking.User before the account it is given, so
                // a loaded account goes with a booking that carries no posted user.
                var mailBooking = user == null ? booking : new BookingCalendarBooking { Id = booking.Id, Note = booking.Note, StartTime = booking.StartTime };
                EmailHelper.SendEmailBooking(resource, mailBooking, user, BookingEmailType.Booking);
            }
            return request.CreateResponse(HttpStatusCode.Created, booking);
        }

        /// <summary>
        /// Cancels a booking by its own id in a context of its own, answering 404 when no row
        /// matches. An active booking inside its cancellation window gets 403 with a message.
        /// Otherwise the booking is marked removed and answered with 204. Only the first removal
        /// stamps a time and may mail the customer. A booking already removed skips the deadline
        /// check and is saved again unchanged.
        /// </summary>
        public static HttpResponseMessage DeleteWebOfficeBooking(int bookingId)
        {
            using (var hk = new FENNENOREntities())
            {
                var bokning = hk.bokningskalenderbokningar.Where(b => b.id == bookingId).FirstOrDefault();
                if (bokning != null)
                {
                    var isRemoved = bokning.borttagen;
                    // The cancellation deadline is the resource's avbokasenasttimmar, in hours
                    // before the start, with 24 when it is unset.
                    var butiksavbokning = bokning.bokningskalenderresurser.avbokasenasttimmar ?? 24;
                    // The offset is in minutes for the store at the booking's start, and
                    // IsNotCancellable adds it to UtcNow to get the store's current time.
                    int storeTimeZoneOffset = TimeZoneHelper.CalculateTimeZoneOffset(hk, bokning.bokningskalenderresurser.butiksid, bokning.start);
                    // For example, with a 24 hour deadline and a start at 09:00, the cutoff is
                    // 09:00 the day before. A request at 10:00 store time that day gets 403.
                    if (!isRemoved && IsNotCancellable(storeTimeZoneOffset, bokning.start, butiksavbokning))
                    {
                        var response = new HttpResponseMessage(HttpStatusCode.Forbidden)
                        {
                            Content = new StringContent(string.Format(bokning.bokningskalenderresurser.avbokasenastmeddelande ?? "Cancellations must be made at least {0} hours before the booked time!", butiksavbokning))
                        };
                        return response;
                    }
                    // The removal time is stamped only when an active booking is removed, so
                    // repeated calls keep the first time.
                    if (!isRemoved)
                    {
                        bokning.borttagenDatumUTC = DateTime.UtcNow;
                    }
                    bokning.borttagen = true;
                    hk.SaveChanges();
                    if (!isRemoved)
                    {
                        // The cancellation mail needs both a resource address and a linked
                        // account. Bookings known only by customer number get no mail.
                        if (!string.IsNullOrEmpty(bokning.bokningskalenderresurser.emailadress) && bokning.bokningskalenderanvandare != null)
                        {
                            // The mail model carries only the id, note and start, and the
                            // customer's details come from the account passed beside it.
                            var modelBooking = new BookingCalendarBooking
                            {
                                Id = bokning.id,
                                Note = bokning.notering,
                                StartTime = bokning.start,
                            };
                            EmailHelper.SendEmailBooking(bokning.bokningskalenderresurser, modelBooking, bokning.bokningskalenderanvandare, BookingEmailType.Delete);
                        }
                    }
                    return new HttpResponseMessage(HttpStatusCode.NoContent);
                }
                else
                {
                    return new HttpResponseMessage(HttpStatusCode.NotFound);
                }
            }
        }

        /// <summary>
        /// Cancels by WellaVexId within a store with no deadline check. Only the first removal
        /// stamps the time and sends the mail.
        /// </summary>
        public static HttpResponseMessage DeleteWellaVexBooking(int WellaVexId, int storeId)
        {
            using (var hk = new FENNENOREntities())
            {
                // Matches the first booking with this till id among the resources of the given
                // store, whether or not it is already removed.
                var bokning = hk.bokningskalenderbokningar.Where(b => b.pckassaid == WellaVexId && b.bokningskalenderresurser.butiksid == storeId).FirstOrDefault();
                if (bokning != null)
                {
                    // The earlier flag is kept so that repeated calls do not restamp the removal
                    // time or mail again.
                    var wasRemoved = bokning.borttagen;
                    bokning.borttagen = true;
                    if (!wasRemoved)
                    {
                        bokning.borttagenDatumUTC = DateTime.UtcNow;
                    }
                    hk.SaveChanges();
                    if (!wasRemoved)
                    {
                        if (!string.IsNullOrEmpty(bokning.bokningskalenderresurser.emailadress) && bokning.bokningskalenderanvandare != null)
                        {
                            var modelBooking = new BookingCalendarBooking
                            {
                                Id = bokning.id,
                                Note = bokning.notering,
                                StartTime = bokning.start,
                            };
                            // The mail thread reads the resource's store after this context is
                            // disposed, so it is loaded here.
                            hk.Entry(bokning.bokningskalenderresurser).Reference(r => r.butikregister).Load();
                            EmailHelper.SendEmailBooking(bokning.bokningskalenderresurser, modelBooking, bokning.bokningskalenderanvandare, BookingEmailType.Delete);
                        }
                    }
                    // Answers 204 for first and repeated removals alike. Only a missing booking
                    // gets 404.
                    return new HttpResponseMessage(HttpStatusCode.NoContent);
                }
                else
                {
                    return new HttpResponseMessage(HttpStatusCode.NotFound);
                }
            }
        }
    

        /// <summary>
        /// Checks whether the exact preferred start is bookable for the requested services,
        /// returning that slot or null. Each schedule period covering the date is tried in turn. A
        /// slot passes when it fits inside the opening hours, starts after the lead time, and
        /// overlaps no active booking. The first period that passes gives the result, and null
        /// comes back when the resource, the schedule or every check fails.
        /// </summary>
        public static BookingCalendarBooking FreeTimeSlotByPreferredDateAndTime(BookingCalendarFreeTimeSlots bookingCalendarFreeTimeSlots) 
        {
            using (var hk = new FENNENOREntities())
            {
                var resource = hk.bokningskalenderresurser.Where(r => r.id == bookingCalendarFreeTimeSlots.ResourceId).FirstOrDefault();
                if (resource == null)
                {
                    return null;
                }
                var preferredDate = bookingCalendarFreeTimeSlots.PreferredDate;
                var preferredTime = bookingCalendarFreeTimeSlots.PreferredTime;
                // Schedule rows whose inclusive date range covers the preferred date. Several can
                // match, for example split opening hours on one day.
                var bookinghours = resource.bokningskalenderresurser_schema.Where(x => preferredDate.Date >= x.startdatum && preferredDate.Date <= x.slutdatum);
                if(bookinghours != null && bookinghours.Any())
                {
                    foreach (var schema in bookinghours)
                    {
                        // The offset depends only on the store and the date, so every schedule row
                        // gets the same value.
                        int storeTimeZoneOffset = TimeZoneHelper.CalculateTimeZoneOffset(hk, resource.butiksid, preferredDate);
                        var starttime = ConstructDateTime(schema.starttid, preferredDate);
                        var endtime = ConstructDateTime(schema.sluttid, preferredDate);
                        // Hours that pass midnight end on the next day. For example, 20:00 to
                        // 02:00 becomes 20:00 to 02:00 the following day.
                        if (starttime > endtime)
                        {
                            endtime = endtime.AddDays(1);
                        }
                        // The service length is the sum of the matched services' minutes, for
                        // example 30 + 45 = 75. When no id matches, the nullable Sum gives null
                        // and the length becomes 0.
                        var servicestime = hk.bokningskalendertjanster.Where(t => bookingCalendarFreeTimeSlots.ServiceIds.Contains(t.id)).Select(t => (int?)t.tid).Sum() ?? 0;
                        var preferredtimestart = ConstructDateTime(preferredTime, preferredDate);
                        // The whole service must fit inside the opening hours. With hours 09:00 to
                        // 17:00, a 16:00 start and 75 minutes ends at 17:15 and fails.
                        if (starttime <= preferredtimestart && endtime >= preferredtimestart.AddMinutes(servicestime))
                        {
                            var currentTimeUtc = DateTime.UtcNow;
                            // This is the store's current time in the same store-local, Utc-tagged
                            // form as the times built by ConstructDateTime, so the two can be
                            // compared.
                            var utcIdealTime = currentTimeUtc.AddMinutes(storeTimeZoneOffset);
                            var lastMinute = resource.bokasenasttimmar ?? 0;
                            // The lead time is bokasenasttimmar hours, or 0 when unset, and the
                            // start must be strictly later. With the store at 08:00 and a 2 hour
                            // lead time, 10:00 is refused and 10:15 passes.
                            if (utcIdealTime.AddHours(lastMinute) < preferredtimestart)
                            {
                                var bookingsstart = preferredtimestart;
                                var bookingsend = preferredtimestart.AddMinutes(servicestime);
                                var doubleBooking1 = CheckIfDoubleBooking(bookingsstart, bookingsend, bookingCalendarFreeTimeSlots.ResourceId, hk);
                                if (doubleBooking1 == null)
                                {
                                    // free booking available
                                    var isNotCancellable = IsNotCancellable(storeTimeZoneOffset, bookingsstart, resource.avbokasenasttimmar);
                                    // The returned times are store-local clock times tagged Utc,
                                    // as ConstructDateTime produces them.
                                    return new BookingCalendarBooking { StartTime = DateTime.SpecifyKind(bookingsstart, DateTimeKind.Utc), EndTime = DateTime.SpecifyKind(bookingsend, DateTimeKind.Utc), IsNotCancellable = isNotCancellable };
                                }
                            }
                        }
                    }          
                }
            }
            return null;
        }

        /// <summary>
        /// Offers free slots near the preferred time on the preferred date. For each schedule row
        /// there are two walks. A backward walk from 15 minutes before the preferred start adds at
        /// most one slot. A forward walk from the preferred start adds one, or two when the
        /// preferred start itself is free. The method returns null for an unknown resource or a
        /// date before the store's today, and an empty list when nothing fits.
        /// </summary>
        public static List<BookingCalendarBooking> FreeTimeSlotNearPreferredTime(BookingCalendarFreeTimeSlots bookingCalendarFreeTimeSlots)
        {
            using (var hk = new FENNENOREntities())
            {
                var resource = hk.bokningskalenderresurser.Where(r => r.id == bookingCalendarFreeTimeSlots.ResourceId).FirstOrDefault();
                if (resource == null)
                {
                    return null;
                }
                var preferredDate = bookingCalendarFreeTimeSlots.PreferredDate;
                var preferredTime = bookingCalendarFreeTimeSlots.PreferredTime;
                var bookings = new List<BookingCalendarBooking>();
                var bookinghours = resource.bokningskalenderresurser_schema.Where(x => preferredDate.Date >= x.startdatum && preferredDate.Date <= x.slutdatum);
                if (bookinghours != null && bookinghours.Any())
                {
                    foreach (var schema in bookinghours)
                    {
                        int storeTimeZoneOffset = TimeZoneHelper.CalculateTimeZoneOffset(hk, resource.butiksid, preferredDate);
                        var serviesedatestore = bookingCalendarFreeTimeSlots.PreferredDate;
                        // The check does not depend on the schedule row, so a past date returns
                        // null on the first row, before any slot is added.
                        if(serviesedatestore.Date < DateTime.UtcNow.AddMinutes(storeTimeZoneOffset).Date){
                            return null;
                        }
                        var starttime = ConstructDateTime(schema.starttid, preferredDate);
                        var endtime = ConstructDateTime(schema.sluttid, preferredDate);
                        if (starttime > endtime)
                        {
                            endtime = endtime.AddDays(1);
                        }
                        var servicestime = hk.bokningskalendertjanster.Where(t => bookingCalendarFreeTimeSlots.ServiceIds.Contains(t.id)).Select(t => (int?)t.tid).Sum() ?? 0;
                        // A candidate may lie at most 1440 minutes (one day) from the preferred
                        // start. The 15 minute interval is the step used when a candidate falls
                        // outside the hours or before the lead time.
                        var findmaxdate = 1440;
                        var intervalInMinutes = 15;
                        var preferredtimestart = ConstructDateTime(preferredTime, preferredDate);
                        var fromDateTime = preferredtimestart.AddMinutes(-intervalInMinutes);
                        var toDateTime = fromDateTime.AddMinutes(servicestime);
                        // The backward walk stops once its start slips into the previous day.
                        // Every step moves the start earlier, so the loop ends.
                        while (preferredDate.Date == fromDateTime.Date)
                        {
                            if (fromDateTime >= starttime && toDateTime <= endtime && fromDateTime <= preferredtimestart && fromDateTime >= preferredtimestart.AddMinutes(-findmaxdate))
                            {
                                var currentTimeUtc = DateTime.UtcNow;
                                var utcIdealTime = currentTimeUtc.AddMinutes(storeTimeZoneOffset);
                                var lastMinute = resource.bokasenasttimmar ?? 0;
                                // Earlier candidates only get earlier, so once a start falls
                                // before the lead time the backward walk gives up instead of
                                // stepping on.
                                if (fromDateTime < utcIdealTime.AddHours(lastMinute))
                                {
                                    break;
                                }
                                var doubleBooking1 = CheckIfDoubleBooking(fromDateTime, toDateTime, bookingCalendarFreeTimeSlots.ResourceId, hk);
                                if (doubleBooking1 == null)
                                {
                                    // found an available timeslot
                                    var isNotCancellable = IsNotCancellable(storeTimeZoneOffset, fromDateTime, resource.avbokasenasttimmar);
                                    bookings.Add(new BookingCalendarBooking { StartTime = DateTime.SpecifyKind(fromDateTime, DateTimeKind.Utc), EndTime = DateTime.SpecifyKind(toDateTime, DateTimeKind.Utc), IsNotCancellable = isNotCancellable });
                                    break;
                                }
                                // After a clash, the next candidate ends exactly where the
                                // clashing booking starts. For example, with 30 minutes and a
                                // booking at 13:30 to 14:15, the candidate 13:45 to 14:15 moves to
                                // 13:00 to 13:30. Touching edges do not count as an overlap.
                                toDateTime = doubleBooking1.start;
                                fromDateTime = toDateTime.AddMinutes(-servicestime);
                                continue;
                            }
                            // Outside the opening hours, the end moves back 15 minutes and the
                            // start follows at the service length before it.
                            toDateTime = toDateTime.AddMinutes(-intervalInMinutes);
                            fromDateTime = toDateTime.AddMinutes(-servicestime);
                        }
                        var fromDateTime2 = preferredtimestart;
                        var toDateTime2 = preferredtimestart.AddMinutes(servicestime);
                        // The forward walk first tries the preferred start itself and stops once
                        // the start reaches the next day.
                        while (preferredDate.Date == fromDateTime2.Date)
                        {
                            if (fromDateTime2 >= starttime && toDateTime2 <= endtime && toDateTime2 >= preferredtimestart && toDateTime2 <= preferredtimestart.AddMinutes(findmaxdate))
                            {
                                var currentTimeUtc = DateTime.UtcNow;
                                var utcIdealTime = currentTimeUtc.AddMinutes(storeTimeZoneOffset);
                                var lastMinute = resource.bokasenasttimmar ?? 0;
                                // Starts before the lead time are skipped in 15 minute steps,
                                // since later candidates may pass.
                                if (fromDateTime2 < utcIdealTime.AddHours(lastMinute))
                                {
                                    fromDateTime2 = fromDateTime2.AddMinutes(intervalInMinutes);
                                    toDateTime2 = fromDateTime2.AddMinutes(servicestime);
                                    continue;
                                }
                                var doubleBooking2 = CheckIfDoubleBooking(fromDateTime2, toDateTime2, bookingCalendarFreeTimeSlots.ResourceId, hk);
                                if (doubleBooking2 == null)
                                {
                                    // found an available timeslot
                                    var isNotCancellable = IsNotCancellable(storeTimeZoneOffset, fromDateTime2, resource.avbokasenasttimmar);
                                    bookings.Add(new BookingCalendarBooking { StartTime = DateTime.SpecifyKind(fromDateTime2, DateTimeKind.Utc), EndTime = DateTime.SpecifyKind(toDateTime2, DateTimeKind.Utc), IsNotCancellable = isNotCancellable });
                                    // For example, a free 14:00 start with 30 minutes adds 14:00
                                    // to 14:30, then tries 14:15 to 14:45 and stops after the next
                                    // free slot.
                                    if(fromDateTime2 == preferredtimestart)
                                    {
                                        // After the preferred start is taken, the next step is 15
                                        // minutes, or the service length when that is shorter and
                                        // above zero. This offers one extra nearby option.
                                        fromDateTime2 = fromDateTime2.AddMinutes(servicestime > intervalInMinutes || servicestime <= 0 ? intervalInMinutes : servicestime);
                                        toDateTime2 = fromDateTime2.AddMinutes(servicestime);
                                        continue;
                                    }
                                    break;
                                }
                                // After a clash, the next candidate starts where the clashing
                                // booking ends.
                                fromDateTime2 = doubleBooking2.slut;
                                toDateTime2 = fromDateTime2.AddMinutes(servicestime);
                                continue;
                            }
                            fromDateTime2 = fromDateTime2.AddMinutes(intervalInMinutes);
                            toDateTime2 = fromDateTime2.AddMinutes(servicestime);
                        }
                    }
                }
                return bookings;
            }
        }

        // Finds the first free time slot from the preferred date and time, searching up to 31 days ahead.
        public static BookingCalendarBooking FirstAvailableTime(BookingCalendarFreeTimeSlots bookingCalendarFreeTimeSlots)
        {
            using (var hk = new FENNENOREntities())
            {
                var resource = hk.bokningskalenderresurser.Where(r => r.id == bookingCalendarFreeTimeSlots.ResourceId).FirstOrDefault();
                if (resource == null)
                {
                    return null;
                }
                var preferredDate = bookingCalendarFreeTimeSlots.PreferredDate;
                var preferredTime = bookingCalendarFreeTimeSlots.PreferredTime;
                var preferredstart = ConstructDateTime(preferredTime, preferredDate);

                // Days 0 to 30 are checked, so the preferred date and the 30 days after it.
                var previousdays = 31;
                
                for (int i = 0; i < previousdays; i++)
                {
                    var checkDate = preferredDate.AddDays(i);
                    var bookinghours = resource.bokningskalenderresurser_schema.Where(x => checkDate >= x.startdatum && checkDate <= x.slutdatum);
                    if (bookinghours.Any())
                    {
                        // Ordered with starttime
                        bookinghours = bookinghours.OrderBy(x => x.starttid);
                        foreach (var schema in bookinghours)
                        {
                            int storeTimeZoneOffset = TimeZoneHelper.CalculateTimeZoneOffset(hk, resource.butiksid, checkDate);
                            var starttime = ConstructDateTime(schema.starttid, checkDate);
                            var endtime = ConstructDateTime(schema.sluttid, checkDate);
                            if (starttime > endtime)
                            {
                                endtime = endtime.AddDays(1);
                            }
                            var servicestime = hk.bokningskalendertjanster.Where(t => bookingCalendarFreeTimeSlots.ServiceIds.Contains(t.id)).Select(t => (int?)t.tid).Sum() ?? 0;
                            var intervalInMinutes = 15;
                            // Each day's walk starts at the opening time. Candidates are checked
                            // until one no longer ends within the hours.
                            var bookingsstart = starttime;
                            var bookingsend = starttime.AddMinutes(servicestime);
                            while (bookingsend <= endtime)
                            {
                                var currentTimeUtc = DateTime.UtcNow;
                                var utcIdealTime = currentTimeUtc.AddMinutes(storeTimeZoneOffset);
                                var lastMinute = resource.bokasenasttimmar ?? 0;
                                if (bookingsstart < utcIdealTime.AddHours(lastMinute))
                                {
                                    // The step is the service length when that is shorter than 15
                                    // minutes and above zero. This walks forward until past the lead time.
                                    bookingsstart = bookingsstart.AddMinutes(servicestime > intervalInMinutes || servicestime <= 0 ? intervalInMinutes : servicestime);
                                    bookingsend = bookingsstart.AddMinutes(servicestime);
                                    continue;
                                }
                                // On the preferred date, a start earlier than the preferred time
                                // jumps straight to it. On later days every start is already past
                                // preferredstart, so no jump happens.
                                if(bookingsstart < preferredstart)
                                {
                                    bookingsstart = preferredstart;
                                    bookingsend = bookingsstart.AddMinutes(servicestime);
                                    continue;
                                }
                                // The first free candidate returns at once. Because the days are
                                // walked in order and each day's rows by start time, it is the
                                // earliest one found.
                                var doubleBooking = CheckIfDoubleBooking(bookingsstart, bookingsend, bookingCalendarFreeTimeSlots.ResourceId, hk);
                                if (doubleBooking == null)
                                {
                                    // free booking available to create booking
                                    var isNotCancellable = IsNotCancellable(storeTimeZoneOffset, bookingsstart, resource.avbokasenasttimmar);
                                    return new BookingCalendarBooking { StartTime = DateTime.SpecifyKind(bookingsstart, DateTimeKind.Utc), EndTime = DateTime.SpecifyKind(bookingsend, DateTimeKind.Utc), IsNotCancellable = isNotCancellable };
                                }
                                // After a clash, the search resumes at the end of the clashing
                                // booking.
                                bookingsstart = doubleBooking.slut;
                                bookingsend = bookingsstart.AddMinutes(servicestime);
                            }
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Splits the time on ':' into hours and minutes and places them on the given date,
        /// dropping the date's own time. For example, "08:30" gives 08:30 that day, and null gives
        /// midnight. A string without ':' makes the index throw, a non-numeric part makes int.Parse
        /// throw, and an hour of 24 or more makes the DateTime constructor throw.
        /// </summary>
        private static DateTime ConstructDateTime(string time, DateTime date)
        {
            int hours = 0, mins = 0;
            if (time != null) 
            {
                var starttimesplit = time.Split(':');
                hours = int.Parse(starttimesplit[0]);
                mins = int.Parse(starttimesplit[1]);
            }
            // as tablet app stores Store's date and time, it constructs the datetime from store's data
            return new DateTime(date.Year, date.Month, date.Day, hours, mins, 0, DateTimeKind.Utc);
        }

        /// <summary>
        /// Checks if Resource is doulblebooked or not, based on Start, End time and resource id
        /// </summary>
        /// <param name="start">Utc Booked Starttime</param>
        /// <param name="end">Utc Booked EndTime</param>
        /// <param name="resourceId">Booking Calendar Resource for which bookings are being blocked</param>
        /// <param name="hk">Database Context</param>
        /// <returns></returns>
        private static bokningskalenderbokningar CheckIfDoubleBooking(DateTime start, DateTime end, int resourceId, FENNENOREntities hk)
        {
            // Two ranges overlap here only when one booking's edge falls strictly inside the
            // other, or when a stored booking covers the whole range. Edges that only touch do not
            // count, so a booking ending at 10:00 does not block a slot starting at 10:00. Removed
            // bookings are ignored, and so are those with pckassaid -1.
            return hk.bokningskalenderbokningar.Where(b => ((b.start > start && b.start < end) || (b.slut > start && b.slut < end)
                        || (b.start <= start && b.slut >= end)) && b.resursid == resourceId && b.borttagen == false && (b.pckassaid != -1)).FirstOrDefault();
        }
        

        /// <summary>
        /// Check store settings to see if a booking can be cancelled or not
        /// Can a booking be cancelled after a certain time before booking time.
        /// </summary>
        /// <param name="storeTimeZoneOffset">Store time zone</param>
        /// <param name="specificDateTime">Booking Start</param>
        /// <param name="lastCancellationTime">Full number of hours, before booking can be cancelled</param>
        /// <returns></returns>
        public static bool IsNotCancellable(int storeTimeZoneOffset, DateTime specificDateTime, int? lastCancellationTime)
        {
            // The store's current time is UtcNow plus the offset in minutes, matching the
            // store-local start it is compared with.
            var currentTimeUtc = DateTime.UtcNow;
            var utcIdealTime = currentTimeUtc.AddMinutes(storeTimeZoneOffset);
            // The cutoff is the start minus the deadline hours, 24 when null. For example, a 15:00
            // start with 24 hours gives 15:00 the day before, so at 16:00 that day the result is
            // true.
            var bokningsbartid = specificDateTime.AddHours(-(lastCancellationTime ?? 24));
            return utcIdealTime > bokningsbartid;
        }
    }
}
