/*
 * Reads every HTML page from the local ZendeTra source and posts them to the HK web service as one
 * JSON batch, logging each step to its own file. The constructor builds the data source from the
 * client settings and an HTTP client from the login settings. Sync then runs in two stages, a
 * fetch and a post, and each stage has its own try/catch. A failed fetch leaves the list null, so
 * nothing is posted. A failed post is logged and does not escape Sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRILEVIO.Models;
using ZendeTra;
using RestSharp;

namespace HKService.Classes
{
    class SyncHtmlPages
    {
        private readonly IZendeTra _brilevio;
        private readonly Store _store;
        private readonly ErrorLogger _el;
        private readonly ClientSettings _cs;
        private readonly ServerSettings _ss;
        private readonly HkLoginSettings _login;
        private RestClient _restClient;

        /// <summary>
        /// The logger keeps the client created here, even after Sync replaces _restClient.
        /// </summary>
        public SyncHtmlPages (Store store, ClientSettings settings, ServerSettings ss, HkLoginSettings login)
        {
            this._store = store;
            this._cs = settings;
            this._ss = ss;
            this._login = login;
            _brilevio = new ZendeTra.ZendeTra(_cs.Server, _cs.Catalog, _cs.Password);
            this._restClient = HkLogin.CreateClient(_ss.WebDir, _login.UserName, _login.Password, _store.Id);
            _el = new ErrorLogger(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\PCKassaHKService\SyncHtmlPagesClass.txt", this._restClient, store.Id, this._ss.LicenseKey);

        }

        public void Sync()
        {
            // Stays null if the fetch throws, which sends control to the "No HtmlPages found."
            // branch, so a failed fetch logs both the error and that message.
            List<HtmlPage> datas = null;
            _el.LogSeperator(_cs.DetailedLoggingEnabled);

            _el.LogInfo("Synchronizing all htmlpages...", _cs.DetailedLoggingEnabled);
            try
            {
                datas = _brilevio.GetHtmlPages();

            }
            catch (Exception ex)
            {
                _el.LogError(ex, "Could not get htmlpages!", _cs.DetailedLoggingEnabled);
            }

            if (datas != null)
            {
                try
                {
                    // A new client is built for every run, replacing the one from the constructor.
                    _restClient = HkLogin.CreateClient(_ss.WebDir, _login.UserName, _login.Password, _store.Id);
                    _el.LogInfo("Number of htmlpages to sync: " + datas.Count, _cs.DetailedLoggingEnabled);

                    var data = datas;

                    // An empty list logs a count of 0 and posts nothing.
                    if (data.Count > 0)
                    {
                        var request = new RestRequest(Method.POST) { Resource = "/htmlpage/Post", RequestFormat = DataFormat.Json };

                        // The whole list goes in one JSON body with no paging, unlike the item and
                        // department syncs.
                        request.AddBody(data);

                        var response = _restClient.Execute(request);

                        // With 12 pages this logs "(/12): " followed by the raw response body.
                        _el.LogInfo("(/" + data.Count() + "): " + response.Content, _cs.DetailedLoggingEnabled);

                    }

                }
                catch (Exception ex)
                {
                    _el.LogError(ex, "SyncHtmlPages", _cs.DetailedLoggingEnabled);
                }
            }
            else
            {
                _el.LogInfo("No HtmlPages found.", _cs.DetailedLoggingEnabled);
            }
            _el.LogSeperator(_cs.DetailedLoggingEnabled);
        }
    }
}
