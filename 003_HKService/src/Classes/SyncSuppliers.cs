/*
 * Sends supplier records from the store database to the web API. It does a full read when 14 days
 * have passed since the last full sync, and otherwise reads only the suppliers changed since the
 * last partial sync. Sync takes a copy of both timestamps on entry and moves them forward once the
 * read succeeds. It puts the copies back if a posted page is rejected or posting throws. Records
 * are posted in pages of 100 with a freshly created REST client, and the settings are saved at the
 * end whether or not posting worked.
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

    internal class SyncSuppliers
    {
        private readonly IZendeTra _brilevio;

        private readonly Store _store;

        private readonly ErrorLogger _el;

        private readonly ClientSettings _cs;

        private readonly ServerSettings _ss;

        private readonly HkLoginSettings _login;

        /// <summary>
        /// Reassigned in Sync; the logger keeps the client it was given in the constructor.
        /// </summary>
        private RestClient _restClient;


        /// <summary>
        /// Initializes a new instance of the <see cref="SyncSuppliers"/> class.
        /// </summary>
        /// <param name="store">
        /// The store.
        /// </param>
        /// <param name="settings">The settings.</param>
        /// <param name="ss">The ss.</param>
        /// <param name="login">The login.</param>
        public SyncSuppliers(Store store, ClientSettings settings, ServerSettings ss, HkLoginSettings login)
        {
            this._store = store;
            this._cs = settings;
            this._ss = ss;
            this._login = login;
            this._brilevio = new ZendeTra(this._cs.Server, this._cs.Catalog, this._cs.Password);
            this._restClient = HkLogin.CreateClient(_ss.WebDir, login.UserName, login.Password, _store.Id);
            // Log output goes to SyncSuppliersClass.txt under the common application data folder;
            // this client is also handed to the logger.
            this._el = new ErrorLogger(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                + "\\PCKassaHKService\\SyncSuppliersClass.txt",
                _restClient,
                store.Id, _ss.LicenseKey);
        }

        /// <summary>
        /// Start the sync.
        /// </summary>
        public void Sync()
        {
            IEnumerable<Supplier> suppliers = null;
            // Snapshots used for rollback. DateTime is a value type, so later changes to the
            // settings do not alter these copies.
            DateTime prevFullSupplierSync = _cs.LastFullSupplierSync;
            DateTime prevPartialSupplierSync = _cs.LastPartialSupplierSync;

            _el.LogSeperator(_cs.DetailedLoggingEnabled);

            //Every 14 days we want to do a full sync
            if ((DateTime.UtcNow - _cs.LastFullSupplierSync).TotalDays >= 14)
            {
                // An unset LastFullSupplierSync (DateTime.MinValue) gives an enormous day count,
                // so a first run always takes this full branch.
                _el.LogInfo("Synchronizing all Suppliers...", _cs.DetailedLoggingEnabled);

                try
                {
                    suppliers = _brilevio.GetSuppliers(_store);
                    // Both timestamps advance on a full read, so the next partial read starts from
                    // now rather than from an older partial mark.
                    _cs.LastFullSupplierSync = DateTime.UtcNow;
                    _cs.LastPartialSupplierSync = DateTime.UtcNow;

                }
                catch (Exception ex)
                {
                    _el.LogError(ex, "Supplier sync error.", _cs.DetailedLoggingEnabled);
                }
            }
            else
            {
                // Reached only when a full sync happened within 14 days. An unset partial mark is
                // moved 14 days back, so a run at noon asks for changes since noon two weeks
                // earlier.
                if (_cs.LastPartialSupplierSync <= DateTime.MinValue)
                {
                    _el.LogInfo("LastPartialSupplierSync variable not set, setting to default value.", _cs.DetailedLoggingEnabled);
                    _cs.LastPartialSupplierSync = DateTime.UtcNow.AddDays(-14);

                }
                try
                {
                    // The partial mark is the cutoff passed to the query and is then advanced to
                    // now; the snapshot brings it back if posting fails.
                    suppliers = _brilevio.GetLatestChangedSuppliers(_cs.LastPartialSupplierSync, _store);
                    _cs.LastPartialSupplierSync = DateTime.UtcNow;
                    _el.LogInfo("Synchronizing StoreSuppliers since last partial sync.", _cs.DetailedLoggingEnabled);
                }
                catch (Exception ex)
                {
                    _el.LogError(ex, "Supplier sync error.", _cs.DetailedLoggingEnabled);
                }
            }

            // A read that threw leaves suppliers null, so nothing is posted and the timestamps
            // keep their earlier values, since they are set only after a successful read.
            if (suppliers != null)
            {
                try
                {
                    // Fresh login just before posting, separate from the constructor's client.
                    _restClient = HkLogin.CreateClient(_ss.WebDir, _login.UserName, _login.Password, _store.Id);

                    int i = 1;
                    // Pages are requested from number 1 onward; the logged count is that of the
                    // first page only.
                    var list = suppliers.Page(i, 100).ToList();


                    _el.LogInfo(
                        "Number of Suppliers to sync: " + list.Count, _cs.DetailedLoggingEnabled);

                    // The loop ends on the first empty page.
                    while (list.Count > 0)
                    {
                        var request = new RestRequest
                                          {
                                              Method = Method.POST,
                                              Resource = "/Supplier/PostSuppliers/",
                                              RequestFormat = DataFormat.Json
                                          };
                        request.AddBody(list);
                        // A failed page does not stop the later pages from being posted; it puts
                        // the markers back, so the next sync sends its suppliers again.
                        var response = _restClient.Execute(request);
                        // Status text and raw body are logged for every page, before the page is
                        // judged.
                        _el.LogInfo(
                            "Controller response: " + response.StatusDescription + " " + response.Content, _cs.DetailedLoggingEnabled);
                        // A page fails when the transport did not complete or the HTTP status
                        // falls outside 200–299. For example, 201 passes, while 400 or a timeout
                        // fails. A rollback does not undo pages that were accepted earlier.
                        if (response.ResponseStatus != ResponseStatus.Completed || (int)response.StatusCode < 200 || (int)response.StatusCode >= 300)
                        {
                            _cs.LastFullSupplierSync = prevFullSupplierSync;
                            _cs.LastPartialSupplierSync = prevPartialSupplierSync;
                        }

                        i++;
                        list = suppliers.Page(i, 100).ToList();

                        
                    }


                }
                catch (Exception ex)
                {
                    // An exception during paging or posting also restores both timestamps, so the
                    // same window is read again on the next run.
                    _el.LogError(ex, "SyncSuppliers", _cs.DetailedLoggingEnabled);
                    _cs.LastFullSupplierSync = prevFullSupplierSync;
                    _cs.LastPartialSupplierSync = prevPartialSupplierSync;
                }
            }
            else
            {
                _el.LogInfo("No Suppliers found.", _cs.DetailedLoggingEnabled);
            }

            _el.LogSeperator(_cs.DetailedLoggingEnabled);

            // Saving comes after all rollback checks, so the stored timestamps reflect whether
            // every page was accepted.
            SettingsHandler.SaveSettings(_cs, "SyncSuppliers", _ss, _login);
        }
    }
}
