/*
 * Keeps bookings in step both ways between the HK web service and the local ZendeTra store on each
 * call to Sync. The down pass fetches the store's bookings from HK and hands each to SetBooking.
 * When the local result is New or Unknown, the booking is posted back to HK through CallbackToHK.
 * The up pass asks HK to remove bookings the local side reports as deleted, then posts every
 * booking from GetBookings. Each pass has its own try/catch, so a failure in the first does not
 * skip the second, and the settings are saved once at the end.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using BRILEVIO.Enums;
using BRILEVIO.Models;
using ZendeTra;
using RestSharp;

#endregion

namespace HKService.Classes
{
    public class SyncBookings
    {
        /// <summary>
        /// Local booking store; Sync calls SetBooking, GetDeletedBookings and GetBookings on it.
        /// </summary>
        private readonly IZendeTra _brilevio;
        private readonly Store _store;
        private readonly ClientSettings _cs;
        private readonly ServerSettings _ss;
        private readonly HkLoginSettings _login;
        /// <summary>
        /// Not readonly because Sync builds a new client before each pass, and CallbackToHK posts
        /// through whichever client is current.
        /// </summary>
        private RestClient _restClient;
        /// <summary>
        /// Receives the client built in the constructor; later replacements of _restClient are not
        /// passed to it.
        /// </summary>
        private readonly ErrorLogger _el;

        /// <summary>
        /// Builds both ends from the settings: the local store from Server, Catalog and Password,
        /// and the HK client from WebDir, the login and the store id. The log file sits under the
        /// common application data folder, one file per sync class.
        /// </summary>
        public SyncBookings(Store store, ClientSettings settings, ServerSettings ss, HkLoginSettings login)
        {
            _store = store;
            _cs = settings;
            _login = login;
            _ss = ss;
            _brilevio = new ZendeTra.ZendeTra(_cs.Server, _cs.Catalog, _cs.Password);
            _restClient = HkLogin.CreateClient(_ss.WebDir, _login.UserName, _login.Password, _store.Id);
            _el = new ErrorLogger(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\PCKassaHKService\\SyncBookingsClass.txt", _restClient, store.Id, _ss.LicenseKey);
        }

        public void Sync()
        {
            _el.LogSeperator(_cs.DetailedLoggingEnabled);
            // A value at or below DateTime.MinValue means no sync time has been stored yet, so it
            // is seeded to now minus 14 days. It is overwritten with the current time once the
            // down pass ends without throwing.
            if (_cs.LastPartialBookingSync <= DateTime.MinValue)
            {
                _el.LogInfo("LastPartialBookingSync variable not set, setting to default value.", _cs.DetailedLoggingEnabled);
                _cs.LastPartialBookingSync = DateTime.UtcNow.AddDays(-14);
            }
            //Get bookings
            try
            {
                // A new client is built here and again before the push pass; the callbacks in this
                // pass go through this one.
                _restClient = HkLogin.CreateClient(_ss.WebDir, _login.UserName, _login.Password, _store.Id);
                var getRequest = new RestRequest(Method.GET)
                {
                    Resource = "BookingCalendarBookings/?storeId=" + _store.Id,
                    RequestFormat = DataFormat.Json
                };

                var response = _restClient.Execute<List<BookingCalendarBooking>>(getRequest);
                // OK is processed, NotFound means the store has no bookings, and any other status
                // throws so the outer catch logs it and LastPartialBookingSync is not advanced by
                // this pass.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    if (response.Data != null)
                    {
                        var bookings = response.Data;
                        var succeeded = 0;
                        var failed = 0;
                        var deleted = 0;
                        var deletedAlready = 0;
                        var created = 0;
                        var modified = 0;
                        var ignored = 0;
                        // succeeded, failed, deleted and deletedAlready describe the local save;
                        // created, modified and ignored describe the callback POST to HK.
                        foreach (var booking in bookings)
                        {
                            try
                            {
                                // The returned status says what the local store did with the
                                // booking and decides whether the booking is posted back to HK.
                                var status = _brilevio.SetBooking(booking, _cs.PcKassaDir);
                                switch (status)
                                {
                                    // New: counted as succeeded and posted back. A 201 counts as
                                    // created, a 204 as modified, and any other status is logged
                                    // with its response body and counted as ignored.
                                    case BookingCalendarBookingStatus.New:
                                        succeeded++;
                                        var newResponse = CallbackToHK(booking);
                                        if (newResponse.StatusCode == HttpStatusCode.Created)
                                        {
                                            created++;
                                        }
                                        else if (newResponse.StatusCode == HttpStatusCode.NoContent)
                                        {
                                            modified++;
                                        }
                                        else
                                        {
                                            _el.LogError(newResponse.Content, _cs.DetailedLoggingEnabled);
                                            ignored++;
                                        }
                                        break;
                                    // This log call always passes true, while the others pass
                                    // DetailedLoggingEnabled.
                                    case BookingCalendarBookingStatus.Error:
                                        _el.LogError("Failure saving booking with id " + booking.Id + " through API!",
                                            true);
                                        failed++;
                                        break;
                                    // Updated is counted as succeeded and nothing is sent back.
                                    case BookingCalendarBookingStatus.Updated:
                                        succeeded++;
                                        break;
                                    // Ignored is counted with the already-deleted bookings,
                                    // matching the summary text below, and nothing is sent back.
                                    case BookingCalendarBookingStatus.Ignored:
                                        deletedAlready++;
                                        break;
                                    // Unknown is posted back and tallied like New, but it is not
                                    // counted as succeeded.
                                    case BookingCalendarBookingStatus.Unknown:
                                        var updateResponse = CallbackToHK(booking);
                                        if (updateResponse.StatusCode == HttpStatusCode.Created)
                                        {
                                            created++;
                                        }
                                        else if (updateResponse.StatusCode == HttpStatusCode.NoContent)
                                        {
                                            modified++;
                                        }
                                        else
                                        {
                                            _el.LogError(updateResponse.Content, _cs.DetailedLoggingEnabled);
                                            ignored++;
                                        }
                                        break;
                                    case BookingCalendarBookingStatus.Deleted:
                                        deleted++;
                                        break;
                                }

                            }
                            catch (Exception x)
                            {
                                // An exception for one booking is logged with its id and counted
                                // as failed, and the loop moves on to the next booking.
                                _el.LogError(x, "Failure saving booking with id " + booking.Id + " through API!",
                                    _cs.DetailedLoggingEnabled);
                                failed++;
                            }
                        }

                        // Zero counts are left out of the message; for example, 3 succeeded and 1
                        // failed gives "Syncing down from HK complete. 3 succeeded. 1 failed. ".
                        _el.LogInfo("Syncing down from HK complete. " +
                                    (succeeded > 0 ? succeeded + " succeeded. " : "") +
                                    (failed > 0 ? failed + " failed. " : "") +
                                    (deleted > 0 ? deleted + " deleted. " : "") +
                                    (deletedAlready > 0 ? deletedAlready + " already deleted bookings on PCKassa (no update done). " : ""), _cs.DetailedLoggingEnabled);

                        // Only logged when at least one booking was posted back.
                        if (created > 0 || modified > 0 || ignored > 0)
                        {
                            _el.LogInfo("Syncing up to HK with new PCKassaId complete. " +
                                        (created > 0 ? created + " created. " : "") +
                                        (modified > 0 ? modified + " modified. " : "") +
                                        (ignored > 0 ? ignored + " ignored. " : ""), _cs.DetailedLoggingEnabled);
                        }
                    }
                    else
                    {
                        _el.LogError("Get bookings from HK returned data = null.", _cs.DetailedLoggingEnabled);
                    }
                }
                else if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    _el.LogInfo("Scheduled syncing down from HK complete. No bookings found.", _cs.DetailedLoggingEnabled);
                }
                else
                {
                    throw new Exception(response.Content);
                }

                // Reached only when nothing above threw, which includes the NotFound and null-data
                // cases.
                _cs.LastPartialBookingSync = DateTime.UtcNow;
            }
            catch (Exception ex)
            {
                _el.LogError(ex, "SyncBookings", _cs.DetailedLoggingEnabled);
            }

            //Push bookings
            try
            {
                _restClient = HkLogin.CreateClient(_ss.WebDir, _login.UserName, _login.Password, _store.Id);
                int created = 0, modified = 0, deleted = 0, ignored = 0;
                try
                {
                    // Each id the local store reports as deleted is sent to HK as a removal POST
                    // keyed by that id and the store id.
                    var deletedBookings = _brilevio.GetDeletedBookings();
                    if (deletedBookings != null)
                    {
                        foreach (var bookingId in deletedBookings)
                        {
                            var getRequestDelete = new RestRequest(Method.POST)
                            {
                                Resource = "BookingCalendarBookings/RemoveBookingByWellaVexId?WellaVexId=" + bookingId + "&storeId=" + _store.Id,
                                RequestFormat = DataFormat.Json
                            };

                            var responseDelete = _restClient.Execute(getRequestDelete);
                            // Only a 204 counts as deleted; any other status is neither counted
                            // nor logged.
                            if (responseDelete.StatusCode == HttpStatusCode.NoContent)
                            {
                                deleted++;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure here is logged, and the posting step below still runs.
                    _el.LogError(ex, "Could not remove bookings!", _cs.DetailedLoggingEnabled);
                }
                try
                {
                    // Every returned booking is posted. A 201 counts as created, a 204 as
                    // modified, and any other status is logged and counted as ignored.
                    var bookings = _brilevio.GetBookings(_store);
                    if (bookings != null)
                    {


                        foreach (var booking in bookings)
                        {
                            var request = new RestRequest(Method.POST)
                            {
                                Resource = "BookingCalendarBookings/Post",
                                RequestFormat = DataFormat.Json
                            };
                            request.AddBody(booking);
                            var r = _restClient.Execute(request);
                            if (r.StatusCode == HttpStatusCode.Created)
                            {
                                created++;
                            }
                            else if (r.StatusCode == HttpStatusCode.NoContent)
                            {
                                modified++;
                            }
                            else
                            {
                                _el.LogError(r.Content, _cs.DetailedLoggingEnabled);
                                ignored++;
                            }
                        }
                        // The time is advanced only when GetBookings returned a list. The summary
                        // also reports the deletions counted in the block above.
                        _cs.LastPartialBookingSync = DateTime.UtcNow;
                        _el.LogInfo("Syncing up to HK complete. " +
                                                (created > 0 ? created + " created. " : "") +
                                                (modified > 0 ? modified + " modified. " : "") +
                                                (deleted > 0 ? deleted + " deleted. " : "") +
                                                (ignored > 0 ? ignored + " ignored. " : ""), _cs.DetailedLoggingEnabled);
                    }
                    else
                    {
                        _el.LogInfo("No bookings to sync to HK.", _cs.DetailedLoggingEnabled);
                    }
                }
                catch (Exception ex)
                {
                    _el.LogError(ex, "Could not get bookings!", _cs.DetailedLoggingEnabled);
                    ignored++;
                }
            }
            catch (Exception ex)
            {
                _el.LogError(ex, "SyncBookings", _cs.DetailedLoggingEnabled);
            }
            // The settings are saved after both passes, so a time set in one pass persists even if
            // the other pass failed.
            SettingsHandler.SaveSettings(_cs, "SyncBookings       ", _ss, _login);
        }

        /// <summary>
        /// Marks StartTime and EndTime as UTC without changing their clock values, then posts the
        /// booking to the same endpoint the push pass uses. This changes the caller's booking
        /// object.
        /// </summary>
        private IRestResponse CallbackToHK(BookingCalendarBooking booking)
        {
            booking.StartTime = DateTime.SpecifyKind(booking.StartTime, DateTimeKind.Utc);
            booking.EndTime = DateTime.SpecifyKind(booking.EndTime, DateTimeKind.Utc);

            var request = new RestRequest(Method.POST)
            {
                Resource = "BookingCalendarBookings/Post",
                RequestFormat = DataFormat.Json
            };
            request.AddBody(booking);
            return _restClient.Execute(request);
        }
    }
}
