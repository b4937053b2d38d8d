/*
 * Fetches this store's temporary prices from the web API and applies them to the local database
 * through ZendeTra. Prices not marked Removed are set, and prices marked Removed are deleted.
 * After a local change with a positive local id, CheckIn reports the web id, the store id and that
 * local id back to the API. Both loops walk the same response, and each price has its own try, so
 * one failure is logged and the rest continue. No sync timestamp is read or saved here.
 */
namespace HKService.Classes
{
    using BRILEVIO.Models;
    using global::HKService.Models;
    using ClientSettings = BRILEVIO.Models.ClientSettings;

    using Microsoft.Win32.TaskScheduler;

    using ZendeTra;

    using RestSharp;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Timers;

    /// <summary>
    /// Class for Syncing Temporary Prices
    /// </summary>
    internal class SyncTemporaryPrices
    {
        private readonly IZendeTra _brilevio;

        private readonly Store _store;

        private readonly ErrorLogger _el;

        private readonly ServerSettings _ss;

        private readonly ClientSettings _cs;
        private readonly HkLoginSettings _login;

        /// <summary>
        /// Initializes a new instance
        /// </summary>
        /// <param name="store"></param>
        /// <param name="cs"></param>
        /// <param name="ss"></param>
        /// <param name="login"></param>
        public SyncTemporaryPrices(Store store, ClientSettings cs, ServerSettings ss, HkLoginSettings login)
        {
            _cs = cs;
            _ss = ss;
            _login = login;
            _brilevio = new ZendeTra(this._cs.Server, this._cs.Catalog, this._cs.Password);
            _store = store;
            // This client serves only the logger; Sync creates its own for the API calls.
            RestClient client = HkLogin.CreateClient(_ss.WebDir, login.UserName, login.Password, _store.Id);
            _el = new ErrorLogger(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                + "\\PCKassaHKService\\SyncTemporaryPricesClass.txt",
                client,
                _store.Id, _ss.LicenseKey);
        }

        /// <summary>
        /// Starts the sync of temporary prices
        /// </summary>
        public void Sync()
        {
            _el.LogSeperator(_cs.DetailedLoggingEnabled);
            _el.LogInfo("Starting sync of temporary prices...", _cs.DetailedLoggingEnabled);

            // Created once per run and also passed to CheckIn, so fetching and confirming share
            // one login.
            RestClient restClient = HkLogin.CreateClient(this._ss.WebDir, _login.UserName, _login.Password, _store.Id);

            // The query asks only for prices belonging to this store's id.
            RestRequest request = new RestRequest
            {
                Method = Method.GET,
                Resource = $"TemporaryPrice/GetByStoreId?storeId={_store.Id}",
                RequestFormat = DataFormat.Json
            };

            IRestResponse<List<TemporaryPrice>> response = restClient.Execute<List<TemporaryPrice>>(request);

            // Only a 200 counts as success. Any other status, including a failed connection, logs
            // the status and ends the run with nothing changed locally.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                foreach (TemporaryPrice price in response.Data.Where(x => !x.Removed))
                {
                    try
                    {
                        // SetTemporaryPrice returns the local id of the stored price; zero or
                        // below is treated as not stored and is not checked in.
                        int pckassaId = _brilevio.SetTemporaryPrice(_cs.PcKassaDir, _store, price);
                        if (pckassaId > 0)
                        {
                            CheckIn(price.Id, pckassaId, restClient);
                        }
                    }
                    catch (Exception ex)
                    {
                        _el.LogError(ex, "Could not set temporary price", _cs.LoggingEnabled);
                    }
                    
                }

                // A removed price needs the local id recorded for this store. First throws when
                // the price lists no entry for this store, and the catch below logs that.
                foreach (TemporaryPrice price in response.Data.Where(x => x.Removed))
                {
                    try
                    {
                        int? pckassaId = price.TemporaryPriceStores.First(x => x.StoreId == _store.Id).PcKassaId;
                        // Without a recorded local id there is nothing to delete and no check-in
                        // is sent.
                        if (pckassaId.HasValue)
                        {
                            _brilevio.DeleteTemporaryPrice(_store, pckassaId.Value);
                            // The deleted id is reported back, so local id 57 sends wellavexId=57;
                            // an id of 0 or below is deleted without a report.
                            if (pckassaId > 0)
                            {
                                CheckIn(price.Id, pckassaId.Value, restClient);
                            }
                        }
                        
                    }
                    catch (Exception ex)
                    {
                        _el.LogError(ex, "Could not delete temporary price", _cs.LoggingEnabled);
                    }
                }

                // The count covers every price in the response: set, removed and failed alike.
                _el.LogInfo($"Sync complete, {response.Data.Count} items synced", _cs.DetailedLoggingEnabled);
            }
            else
            {
                _el.LogInfo($"Sync complete, no items found. ({response.StatusCode})", _cs.DetailedLoggingEnabled);
            }
        }

        /// <summary>
        /// Confirms one price with a GET that carries the web id, the store id and the local id;
        /// the response is not read.
        /// </summary>
        private void CheckIn(int id, int pckassaId, RestClient client)
        {
            RestRequest request = new RestRequest
            {
                Method = Method.GET,
                Resource = $"TemporaryPrice/CheckIn?id={id}&storeId={_store.Id}&wellavexId={pckassaId}",
                RequestFormat = DataFormat.Json
            };

            client.Execute(request);
        }
    }
}
