/*
 * Copies booking-calendar resource schedules from the store database, reached through ZendeTra, to
 * the web API in pages of 100. After each page it asks the database to delete the change records
 * that the API reports as handled. The constructor builds the database access from the client
 * settings, plus a REST client that the ErrorLogger keeps for its reports. Sync uses
 * LastResourceScheduleSync to choose between a full read and a changed-only read, posts every
 * page, and then saves the settings so the new timestamp carries over to the next run.
 */
namespace HKService.Classes
{
    using BRILEVIO.Models;
    using global::HKService.Models;
    using ClientSettings = BRILEVIO.Models.ClientSettings;

    using ZendeTra;

    using RestSharp;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceProcess;
    using System.Timers;

    internal class SyncResourceSchedule
    {
        private readonly IZendeTra _brilevio;

        private readonly Store _store;

        private readonly ErrorLogger _el;

        private readonly ClientSettings _cs;

        private readonly ServerSettings _ss;

        private readonly HkLoginSettings _login;

        /// <summary>
        /// Not readonly because Sync replaces it with a fresh client before posting; the logger
        /// keeps the client it was constructed with.
        /// </summary>
        private RestClient _restClient;


        /// <summary>
        /// Initializes a new instance of the <see cref="SyncResourceSchedule"/> class.
        /// </summary>
        /// <param name="store">
        /// The store.
        /// </param>
        /// <param name="settings">The settings.</param>
        /// <param name="ss">The ss.</param>
        /// <param name="login">The login.</param>
        public SyncResourceSchedule(Store store, ClientSettings settings, ServerSettings ss, HkLoginSettings login)
        {
            this._store = store;
            this._cs = settings;
            this._ss = ss;
            this._login = login;
            this._brilevio = new ZendeTra(this._cs.Server, this._cs.Catalog, this._cs.Password);
            // Logs in with the HkLoginSettings credentials and the store id; this first client is
            // the one handed to the logger.
            this._restClient = HkLogin.CreateClient(_ss.WebDir, login.UserName, login.Password, _store.Id);
            // Each sync class writes to its own text file under the common application data
            // folder; this one writes to SyncResourceScheduleClass.txt.
            this._el = new ErrorLogger(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                + "\\PCKassaHKService\\SyncResourceScheduleClass.txt",
                _restClient,
                store.Id, _ss.LicenseKey);
        }

        /// <summary>
        /// Start the sync.
        /// </summary>
        public void Sync()
        {
            // The outer handler also catches a failure of the changed-only read, which has no try
            // of its own. In that case the settings are not saved.
            try
            {
                IEnumerable<BookingCalendarResourceSchedule> schedules= null;


                // An unset timestamp, at or below DateTime.MinValue, is moved to 14 days ago.
                // Since that is more than a day old, the branch below then does a full read.
                if ( _cs.LastResourceScheduleSync <= DateTime.MinValue)
                {
                    _el.LogInfo("LastResourceScheduleSync variable not set, setting it to default value.", _cs.DetailedLoggingEnabled);
                    _cs.LastResourceScheduleSync = DateTime.UtcNow.AddDays(-14);
                }

                _el.LogSeperator(_cs.DetailedLoggingEnabled);

                // A full read happens once a day or more has passed. For example, a last sync 30
                // hours ago gives TotalDays 1.25 and a full read, while 20 hours ago gives about
                // 0.83 and only changed schedules.
                if ((DateTime.UtcNow - _cs.LastResourceScheduleSync).TotalDays >= 1)
                {
                    _el.LogInfo("Synchronizing all Resource Schedules...", _cs.DetailedLoggingEnabled);
                    try
                    {
                        schedules = _brilevio.GetResourceSchedules(_store);
                        // The timestamp moves only after a successful full read. On failure,
                        // schedules stays null, nothing is posted and the old timestamp is saved,
                        // so the next run tries a full read again.
                        _cs.LastResourceScheduleSync = DateTime.UtcNow;
                    }
                    catch (Exception ex)
                    {
                        _el.LogError(ex, "Resource Schedule sync error.", _cs.DetailedLoggingEnabled);
                    }

                }
                else
                {
                    _el.LogInfo("Syncronising Resource Schedules since last sync", _cs.DetailedLoggingEnabled);
                    // No timestamp is passed here: ZendeTra decides which rows count as changed,
                    // and rows confirmed by the API are later removed through
                    // DeleteChangedResourceSchedules.
                    schedules = _brilevio.GetChangedResourceSchedules(_store);
                    _cs.LastResourceScheduleSync = DateTime.UtcNow;
                }

                if (schedules != null)
                {
                    try
                    {
                        // A new client is created right before posting, so the login made in the
                        // constructor is not reused for the upload.
                        _restClient = HkLogin.CreateClient(_ss.WebDir, _login.UserName, _login.Password, _store.Id);

                        int i = 1;
                        // Pages are requested starting from number 1. The count logged next is the
                        // size of this first page only, not of the whole set.
                        var list = schedules.Page(i, 100).ToList();


                        _el.LogInfo(
                            "Number of Resource Schedules to sync: " + list.Count, _cs.DetailedLoggingEnabled);

                        // An empty page ends the loop, so an empty sequence posts nothing.
                        while (list.Count > 0)
                        {
                            var request = new RestRequest
                                              {
                                                  Method = Method.POST,
                                                  Resource = "/BookingCalendarResourceSchedules/Post",
                                                  RequestFormat = DataFormat.Json
                                              };
                            request.AddBody(list);
                            // The reply is read as one BookingCalendarResourceSchedule, whose
                            // ResponseMessage and SuccessfullChangeIds carry the controller's
                            // result for the whole page.
                            var response = _restClient.Execute<BookingCalendarResourceSchedule>(request);
                            // When the call fails or returns no body, nothing is deleted, so that
                            // page's change records stay in the database.
                            if (response != null && response.Data != null)
                            {
                                _el.LogInfo("Controller response: " + response.Data.ResponseMessage, _cs.DetailedLoggingEnabled);
                                _brilevio.DeleteChangedResourceSchedules(response.Data.SuccessfullChangeIds);
                            }

                            i++;
                            list = schedules.Page(i, 100).ToList();

                        }
                    }
                    catch (Exception ex)
                    {
                        _el.LogError(ex, "SyncResourceSchedule", _cs.DetailedLoggingEnabled);
                    }
                }
                else
                {
                    _el.LogInfo("No Resource Schedules found.", _cs.DetailedLoggingEnabled);
                }

                // Reached even after a posting error, because the inner handler catches it, so the
                // advanced timestamp is still persisted.
                SettingsHandler.SaveSettings(_cs, "ResourceSchedules", _ss, _login);
            }
            catch (Exception ex)
            {
                _el.LogError(ex, "SyncResourceSchedule", _cs.DetailedLoggingEnabled);
            }
        }
    }
}
