/*
 * Exposes HTTP endpoints that read, synchronise and test-mail booking calendar resources stored
 * through FENNENOREntities. The read endpoints skip rows whose borttagen is true and turn each
 * entity into a BookingCalendarResource through GetResource, which hides any stored SMTP password
 * behind a fixed mask. Post takes a batch and matches each item to an existing row by PCKassaId
 * and store id, then updates that row or inserts a new one. Items flagged IsSentFromPCKassa set
 * only the name on existing rows, and new rows get default settings; other items carry full
 * settings, services and an image. When any item came from PCKassa, a final pass flags the store's
 * rows that are missing from the batch.
 */
using BRILEVIO.Addons;
using BRILEVIO.Controllers.HelpClasses;
using BRILEVIO.Entities;
using BRILEVIO.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using System.Web.Script.Serialization;

namespace BRILEVIO.Controllers
{
    /// <summary>
    /// Each action opens its own FENNENOREntities context and disposes it before returning, so
    /// entities never outlive one request.
    /// </summary>
    public class BookingCalendarResourcesController : ApiController
    {
        /// <summary>
        /// Default for bokasenasttimmar, used only when a PCKassa sync creates a new row.
        /// </summary>
        private const int _LastBookingTime = 1;
        /// <summary>
        /// Default for avbokasenasttimmar on rows created by a PCKassa sync; it matches the 24
        /// stated in no other place but the row itself.
        /// </summary>
        private const int _LastCancellationTime = 24;
        /// <summary>
        /// Stored as is on new PCKassa rows; the {0} placeholder is left for whatever later formats
        /// the message.
        /// </summary>
        private const string _LastCancellationMessage = "Cancellations must be made at least {0} hours before the booked time!";

        /// <summary>
        /// Returns every resource whose borttagen is false or null, ordered by namn, or 404 when
        /// there are none.
        /// </summary>
        public HttpResponseMessage Get()
        {
            List<BookingCalendarResource> resources = new List<BookingCalendarResource>();

            try
            {
                using (FENNENOREntities context = new FENNENOREntities())
                {
                    // The filter uses borttagen != true rather than == false so that rows with a
                    // null flag are still listed.
                    var bId = context.bokningskalenderresurser.Where(r => r.borttagen != true).OrderBy(r => r.namn);
                    if (!bId.Any())
                        return Request.CreateResponse(HttpStatusCode.NotFound, "No resources found in database.");

                    // The query runs against the database again here, after Any() already ran
                    // once; both happen inside the same open context.
                    foreach (var resource in bId)
                        resources.Add(this.GetResource(resource));

                    return Request.CreateResponse(HttpStatusCode.OK, resources);
                }
            }
            catch (Exception ex)
            {
                // The 0 passed here and in the other read actions is the store id slot, since no
                // store is known for a full listing.
                ErrorHelper.SaveExceptionToServer(ex, 0);

                return Request.CreateResponse(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(ex));
            }
        }

        /// <summary>
        /// Looks up a single resource by primary key, treating rows whose borttagen is true as
        /// absent, so they give 404 rather than 200.
        /// </summary>
        public HttpResponseMessage GetById(int resourceId)
        {
            try
            {
                using (FENNENOREntities context = new FENNENOREntities())
                {
                    var bId = context.bokningskalenderresurser.Where(r => r.id == resourceId && r.borttagen != true).FirstOrDefault();
                    if (bId != null)
                    {

                        BookingCalendarResource resource = this.GetResource(bId);

                        return Request.CreateResponse(HttpStatusCode.OK, resource);
                    }
                    else
                        return Request.CreateResponse(HttpStatusCode.NotFound, "No resource with id " + resourceId + "found in database.");
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.SaveExceptionToServer("ResourceID: " + resourceId, ex, 0);

                return Request.CreateResponse(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(ex));
            }
        }

        /// <summary>
        /// Same lookup as GetById but keyed on pckassaid; if several non-removed rows share that
        /// value, FirstOrDefault returns whichever the database yields first.
        /// </summary>
        public HttpResponseMessage GetByPCKassaId(int PCKassaId)
        {
            try
            {
                using (FENNENOREntities context = new FENNENOREntities())
                {
                    var bId = context.bokningskalenderresurser.Where(r => r.pckassaid == PCKassaId && r.borttagen != true).FirstOrDefault();
                    if (bId != null)
                    {
                        BookingCalendarResource resource = this.GetResource(bId);

                        return Request.CreateResponse(HttpStatusCode.OK, resource);
                    }
                    else
                        return Request.CreateResponse(HttpStatusCode.NotFound, "No resource with PCKassaId " + PCKassaId + "found in database.");
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.SaveExceptionToServer("PCKassaID: " + PCKassaId, ex, 0);

                return Request.CreateResponse(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(ex));
            }
        }

        /// <summary>
        /// Synchronises a batch and always answers 200 with a summary of ignored, updated and
        /// created counts, except for a null body. Example: three items, one with PCKassaId 0, one
        /// matching an existing row and one new, give "1 ignored, 1 updated, 1 created".
        /// </summary>
        public HttpResponseMessage Post(List<BookingCalendarResource> resources)
        {
            if (resources == null)
                return Request.CreateResponse(HttpStatusCode.NoContent, "Resources was null");

            int ignored = 0;
            int updated = 0;
            int created = 0;
            // Holds the StoreId of the last item processed, and the removal pass after the loop
            // uses only that store, so a batch is expected to hold one store.
            int storeId = -1;
            // Becomes true as soon as any single item has IsSentFromPCKassa set, which switches on
            // the removal pass below.
            bool sentFromPCKassa = false;

            using (FENNENOREntities context = new FENNENOREntities())
            {
                foreach (BookingCalendarResource resource in resources)
                {
                    // Each item has its own try, so one failing item is logged and counted as
                    // ignored while the rest of the batch continues.
                    try
                    {
                        storeId = resource.StoreId;

                        // Items with a PCKassaId of zero or below cannot be matched or created and
                        // are only counted as ignored.
                        if (resource.PCKassaId > 0)
                        {
                            // The match needs both pckassaid and butiksid, and it does not filter
                            // on borttagen, so a removed row is found and revived rather than
                            // duplicated.
                            var bId = context.bokningskalenderresurser.Where(r => r.pckassaid == resource.PCKassaId && r.butiksid == resource.StoreId);

                            if (resource.IsSentFromPCKassa)
                            {
                                sentFromPCKassa = true;
                                // A PCKassa item changes only namn and clears borttagen on an
                                // existing row; visningsnamn, email settings, services and images
                                // stay as edited elsewhere.
                                if (bId.Any())
                                {
                                    var x = bId.FirstOrDefault();
                                    x.namn = resource.FullName;
                                    x.borttagen = false;


                                    context.SaveChanges();
                                    updated++;
                                }
                                else
                                {
                                    // New PCKassa rows start with visningsnamn equal to the full
                                    // name and with the class defaults and example email texts,
                                    // since the PCKassa payload carries no such settings.
                                    var newResource = new bokningskalenderresurser()
                                    {
                                        pckassaid = resource.PCKassaId,
                                        butiksid = resource.StoreId,
                                        namn = resource.FullName,
                                        visningsnamn = resource.FullName,
                                        bokasenasttimmar = _LastBookingTime,
                                        avbokasenasttimmar = _LastCancellationTime,  
                                        avbokasenastmeddelande = _LastCancellationMessage,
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

                                    context.bokningskalenderresurser.Add(newResource);
                                    // Saving per item means the created and updated counts match
                                    // rows that really reached the database before the next item
                                    // starts.
                                    context.SaveChanges();

                                    created++;
                                }
                            }
                            else
                            {
                                // A non-PCKassa item overwrites every setting with the posted
                                // values, including nulls, so a client must send the full resource
                                // and not only the changed fields.
                                if (bId.Any())
                                {
                                    var x = bId.FirstOrDefault();
                                    x.namn = resource.FullName;
                                    x.visningsnamn = resource.DisplayName;
                                    x.beskrivning = resource.Description;
                                    x.bokasenasttimmar = resource.LastBookingTime;
                                    x.avbokasenasttimmar = resource.LastCancellationTime;
                                    x.avbokasenastmeddelande = resource.LastCancellationMessage;
                                    x.emailadress = resource.Email;
                                    x.emailsmtpserver = resource.EmailSmtpServer;
                                    x.emailsmtpport = resource.EmailSmtpPort;
                                    x.emailsmtpanvnamn = resource.EmailSmtpUsername;

                                    // The password has three outcomes: the ten-asterisk mask keeps
                                    // the stored value, null clears it, and any other string is
                                    // encrypted with cTripleDES and stored. The mask is the same
                                    // one GetResource sends out, so a resource read and posted
                                    // back unchanged keeps its password.
                                    if (resource.EmailSmtpPassword != null && resource.EmailSmtpPassword != "**********")
                                    {
                                        UTF8Encoding utf8encoder = new UTF8Encoding();
                                        byte[] keyForEncrypting = utf8encoder.GetBytes("REPLACE_WITH_24_BYTE_KEY");
                                        byte[] initVector = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                                        cTripleDES ctrDES = new cTripleDES(keyForEncrypting, initVector);
                                        string encryptedPassword = ctrDES.Encrypt(resource.EmailSmtpPassword);
                                        x.emailsmtplosen = encryptedPassword;
                                    }
                                    else if(resource.EmailSmtpPassword != "**********")
                                    {
                                        x.emailsmtplosen = null;
                                    }

                                    x.emailsmtpSSL = resource.EmailSmtpEnableSSL;
                                    x.emailamnebokning = resource.EmailSubjectBooking;
                                    x.emailtextbokning = resource.EmailBodyBooking;
                                    x.emailamnebekrafta = resource.EmailSubjectConfirm;
                                    x.emailtextbekrafta = resource.EmailBodyConfirm;
                                    x.emailamneavvisa = resource.EmailSubjectReject;
                                    x.emailtextavvisa = resource.EmailBodyReject;
                                    x.emailamneavboka = resource.EmailSubjectDelete;
                                    x.emailtextavboka = resource.EmailBodyDelete;
                                    x.borttagen = false;

                                    // A null Services list leaves the links as they are, while an
                                    // empty list removes them all.
                                    if (resource.Services != null)
                                    {
                                        // ToList takes a snapshot first, because removing from the
                                        // navigation collection while looping over it directly
                                        // would throw.
                                        foreach (var serviceX in x.bokningskalendertjanster.ToList())
                                        {
                                            x.bokningskalendertjanster.Remove(serviceX);
                                        }

                                        // Service ids with no matching row are skipped without
                                        // error, so the saved links can be fewer than the posted
                                        // ids.
                                        foreach (int service in resource.Services)
                                        {
                                            var serviceNew = context.bokningskalendertjanster.Where(t => t.id == service).FirstOrDefault();
                                            if (serviceNew != null)
                                                x.bokningskalendertjanster.Add(serviceNew);
                                        }
                                    }

                                    // Sending an image replaces every stored image for the
                                    // resource with this single one; a null Image keeps the
                                    // existing ones.
                                    if (resource.Image != null)
                                    {
                                        // Images are removed from the context set rather than only
                                        // from the navigation collection, so the rows are deleted
                                        // and not just unlinked.
                                        foreach (var imageX in x.bilder.ToList())
                                            context.bilder.Remove(imageX);

                                        var newImage = new bilder()
                                        {
                                            filnamn = resource.Image.Name,
                                            bild = resource.Image.ImageData.ToArray(),
                                            typ = ConstructImageTypeString(resource.Image.ImageType),
                                            bokningskalenderresursid = x.id
                                        };

                                        x.bilder.Add(newImage);
                                    }
                                    context.SaveChanges();
                                    updated++;
                                }
                                else
                                {
                                    // Inserts a full resource from a non-PCKassa item; services
                                    // and image are not applied on this path, only on updates.
                                    var newResource = new bokningskalenderresurser();
                                    newResource.pckassaid = resource.PCKassaId;
                                    newResource.butiksid = resource.StoreId;
                                    newResource.namn = resource.FullName;
                                    newResource.visningsnamn = resource.DisplayName;
                                    newResource.beskrivning = resource.Description;
                                    newResource.bokasenasttimmar = resource.LastBookingTime;
                                    newResource.avbokasenasttimmar = resource.LastCancellationTime;
                                    newResource.avbokasenastmeddelande = resource.LastCancellationMessage;
                                    newResource.emailadress = resource.Email;
                                    newResource.emailsmtpserver = resource.EmailSmtpServer;
                                    newResource.emailsmtpport = resource.EmailSmtpPort;
                                    newResource.emailsmtpanvnamn = resource.EmailSmtpUsername;
                                    newResource.emailsmtpSSL = resource.EmailSmtpEnableSSL;
                                    newResource.emailamnebokning = resource.EmailSubjectBooking;
                                    newResource.emailtextbokning = resource.EmailBodyBooking;
                                    newResource.emailamnebekrafta = resource.EmailSubjectConfirm;
                                    newResource.emailtextbekrafta = resource.EmailBodyConfirm;
                                    newResource.emailamneavvisa = resource.EmailSubjectReject;
                                    newResource.emailtextavvisa = resource.EmailBodyReject;
                                    newResource.emailamneavboka = resource.EmailSubjectDelete;
                                    newResource.emailtextavboka = resource.EmailBodyDelete;
                                    newResource.borttagen = false;

                                    // Applies the same three-way password rule as the update path,
                                    // so a mask on a new row leaves emailsmtplosen unset.
                                    if (resource.EmailSmtpPassword != null && resource.EmailSmtpPassword != "**********")
                                    {
                                        UTF8Encoding utf8encoder = new UTF8Encoding();
                                        byte[] keyForEncrypting = utf8encoder.GetBytes("REPLACE_WITH_24_BYTE_KEY");
                                        byte[] initVector = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                                        cTripleDES ctrDES = new cTripleDES(keyForEncrypting, initVector);
                                        string encryptedPassword = ctrDES.Encrypt(resource.EmailSmtpPassword);
                                        newResource.emailsmtplosen = encryptedPassword;
                                    }
                                    else if (resource.EmailSmtpPassword != "**********")
                                    {
                                        newResource.emailsmtplosen = null;
                                    }

                                    context.bokningskalenderresurser.Add(newResource);
                                    context.SaveChanges();
                                    created++;
                                }
                            }
                        }
                        else
                            ignored++;
                    }
                    catch (Exception ex)
                    {
                        // The null checks matter here because a null item throws inside the try
                        // before any field is read, and its id and store are then logged as -1.
                        ErrorHelper.SaveExceptionToServer("ResourceID: " + (resource == null ? "-1" : resource.Id.ToString()), ex, resource == null ? -1 : resource.StoreId);
                        ignored++;
                    }
                }

                try
                {
                    // The removal pass runs only after the whole batch is saved, so rows created
                    // in this call are already present and are not flagged.
                    if (sentFromPCKassa)
                    {
                        var bId = context.bokningskalenderresurser.Where(r => r.butiksid == storeId);
                        // The difference is taken between the store's pckassaid values and all
                        // posted PCKassaIds. Example: a store holding 3, 5 and 7 and a batch of 3
                        // and 5 leaves 7, which gets borttagen set.
                        IEnumerable<int> ids = bId.Select(x => x.pckassaid).Except(resources.Select(x => x.PCKassaId));
                        foreach (int id in ids)
                        {
                            bId.FirstOrDefault(x => x.pckassaid == id).borttagen = true;
                            foreach(var booking in bId.FirstOrDefault(x => x.pckassaid == id).bokningskalenderbokningar)
                            {
                                // Local time is UTC shifted by the store's TimeZoneOffset in
                                // minutes, with no offset when it is null. Example: UtcNow 10:00
                                // and offset 120 give 12:00, so a booking at 11:30 is flagged and
                                // one at 13:00 is kept.
                                var startTidLokalt = DateTime.UtcNow.AddMinutes((double)(bId.FirstOrDefault(x => x.pckassaid == id).butikregister.TimeZoneOffset ?? 0));
                                // Only bookings that start before the current local time are
                                // flagged; later bookings of a removed resource keep their state.
                                if (booking.start < startTidLokalt)
                                    booking.borttagen = true;
                            }
                        }
                        context.SaveChanges();
                    }
                }
                catch (Exception ex)
                {
                    // Only the first item's id and store are logged, since the failure is not tied
                    // to a single resource.
                    if (resources.Count() > 0)
                        ErrorHelper.SaveExceptionToServer("ResourceID: " + resources.First().Id, ex, resources.First().StoreId);
                    else
                        ErrorHelper.SaveExceptionToServer("ResourceID: ?", ex, -1);

                    // A failure in the removal pass still answers 200, and only the message shows
                    // that the sync did not finish; per-item changes saved earlier stay in place.
                    return Request.CreateResponse(HttpStatusCode.OK, "Resources not syncronized correctly");
                }
            }

            return Request.CreateResponse(HttpStatusCode.OK, String.Format("Resources syncronized ({0} ignored, {1} updated, {2} created)", ignored, updated, created));
        }

        /// <summary>
        /// Passes the posted resource, with its current unsaved settings, straight to EmailHelper;
        /// any exception becomes a 500 with no body.
        /// </summary>
        public HttpResponseMessage PostSendTestMail(BookingCalendarResource resource)
        {
            try
            {
                EmailHelper.SendTestEmailResource(resource);
                return Request.CreateResponse(HttpStatusCode.OK);
            }
            catch
            {
                return Request.CreateResponse(HttpStatusCode.InternalServerError);
            }
        }

        private HttpResponseMessage BuildExceptionResponse(Exception e)
        {
            string ret = "***Exception***: " + e.Message;
            for (Exception ie = e.InnerException; ie != null; ie = ie.InnerException)
            {
                ret += String.Format(" ***InnerExeption***: {0} ", ie.Message);
            }
            ret += " ***StackTrace***: " + e.StackTrace;
            return Request.CreateResponse(HttpStatusCode.InternalServerError, ret);
        }

        /// <summary>
        /// Maps an entity to the API model, returning null for a null entity. It reads the
        /// bokningskalendertjanster navigation, so it must run while the context that loaded the
        /// entity is still open.
        /// </summary>
        private BookingCalendarResource GetResource(bokningskalenderresurser bokningskalenderresurser)
        {
            BookingCalendarResource resource = null;
            if (bokningskalenderresurser != null)
            {
                resource = new BookingCalendarResource()
                {
                    Id = bokningskalenderresurser.id,
                    PCKassaId = bokningskalenderresurser.pckassaid,
                    StoreId = bokningskalenderresurser.butiksid,
                    FullName = bokningskalenderresurser.namn,
                    Description = bokningskalenderresurser.beskrivning,
                    DisplayName = bokningskalenderresurser.visningsnamn,
                    LastBookingTime = bokningskalenderresurser.bokasenasttimmar,
                    LastCancellationTime = bokningskalenderresurser.avbokasenasttimmar,
                    LastCancellationMessage = bokningskalenderresurser.avbokasenastmeddelande,
                    Email = bokningskalenderresurser.emailadress,
                    EmailSmtpServer = bokningskalenderresurser.emailsmtpserver,
                    EmailSmtpPort = bokningskalenderresurser.emailsmtpport,
                    EmailSmtpUsername = bokningskalenderresurser.emailsmtpanvnamn,
                    EmailSmtpEnableSSL = bokningskalenderresurser.emailsmtpSSL ?? false,
                    EmailSubjectBooking = bokningskalenderresurser.emailamnebokning,
                    EmailBodyBooking = bokningskalenderresurser.emailtextbokning,
                    EmailSubjectConfirm = bokningskalenderresurser.emailamnebekrafta,
                    EmailBodyConfirm = bokningskalenderresurser.emailtextbekrafta,
                    EmailSubjectReject = bokningskalenderresurser.emailamneavvisa,
                    EmailBodyReject = bokningskalenderresurser.emailtextavvisa,
                    EmailSubjectDelete = bokningskalenderresurser.emailamneavboka,
                    EmailBodyDelete = bokningskalenderresurser.emailtextavboka,
                    Services = bokningskalenderresurser.bokningskalendertjanster.Select(x => x.id).ToList(),
                };

                // The stored password is never returned: an empty string means none is set and ten
                // asterisks mean one exists, and Post reads that mask back as keep unchanged.
                if (String.IsNullOrWhiteSpace(bokningskalenderresurser.emailsmtplosen))
                    resource.EmailSmtpPassword = "";
                else
                    resource.EmailSmtpPassword = "**********";
            }
            return resource;
        }

        /// <summary>
        /// Builds a data URI prefix from a MIME type, using JPEG when the type is null or blank.
        /// Example: "image/png" gives "data:image/png;base64," and "  " gives
        /// "data:image/jpeg;base64,".
        /// </summary>
        private string ConstructImageTypeString(string str)
        {
            return str == null || str.Trim() == "" ? "data:image/jpeg;base64," : string.Format("data:{0};base64,", str);
        }
    }
}
