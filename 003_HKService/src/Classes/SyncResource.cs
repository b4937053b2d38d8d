/*
 * Reads the booking calendar resources for the store from the local ZendeTra source and posts them
 * to the HK web service in one JSON request. The constructor prepares the data source, an HTTP
 * client and a logger that writes to its own file. Sync fetches first, and posts only if the fetch
 * produced a result. A throwing fetch or post is logged and does not escape Sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRILEVIO.Models;
using ZendeTra;
using RestSharp;

namespace HKService.Classes
{
    class SyncResource
    {
        private readonly IZendeTra _brilevio;
        private readonly Store _store;
        private ErrorLogger _el;
        private readonly ClientSettings _cs;
        private readonly ServerSettings _ss;
        private readonly HkLoginSettings _login;
        private RestClient _restClient;

        /// <summary>
        /// The logger captures the client made here. Sync later replaces _restClient without
        /// updating the logger.
        /// </summary>
        public SyncResource(Store store, ClientSettings settings, ServerSettings ss, HkLoginSettings login)
        {
            this._store = store;
            this._cs = settings;
            this._ss = ss;
            this._login = login;
            _brilevio = new ZendeTra.ZendeTra(_cs.Server, _cs.Catalog, _cs.Password);
            this._restClient = HkLogin.CreateClient(_ss.WebDir, _login.UserName, _login.Password, _store.Id);
            _el = new ErrorLogger(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\PCKassaHKService\SyncResourceClass.txt", this._restClient, store.Id, this._ss.LicenseKey);
        }

        public void Sync()
        {
            // Stays null if GetResources throws, which leads to the "No Resources found." message
            // as well as the logged error.
            var ressources = default(IEnumerable<BookingCalendarResource>);
            _el.LogSeperator(_cs.DetailedLoggingEnabled);

            _el.LogInfo("Synchronizing all Resources...", _cs.DetailedLoggingEnabled);

            try
            {
                ressources = _brilevio.GetResources(_store);

            }
            catch (Exception ex)
            {
                _el.LogError(ex, "Resources sync error.", _cs.DetailedLoggingEnabled);
            }
            // An empty result still passes this check, so it logs a count of 0 and posts an empty
            // body.
            if (ressources != null)
            {
                try
                {
                    _restClient = HkLogin.CreateClient(_ss.WebDir, _login.UserName, _login.Password, _store.Id);
                    // Count() enumerates the sequence once here, and AddBody serializes it again
                    // below.
                    _el.LogInfo("Number of Resources to sync: " + ressources.Count(), _cs.DetailedLoggingEnabled);

                    var request = new RestRequest(Method.POST) { Resource = "/BookingCalendarResources/Post", RequestFormat = DataFormat.Json };

                    // All resources go in one request without paging.
                    request.AddBody(ressources);

                    var response = _restClient.Execute(request);

                    _el.LogInfo("Controller response: " + response.Content, _cs.DetailedLoggingEnabled);

                }
                catch (Exception ex)
                {
                    _el.LogError(ex, "SyncResources", _cs.DetailedLoggingEnabled);
                }
            }
            else
            {
                _el.LogInfo("No Resources found.", _cs.DetailedLoggingEnabled);
            }
            _el.LogSeperator(_cs.DetailedLoggingEnabled);
        }
    }
}
