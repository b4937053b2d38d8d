/*
 * Pulls the full list of the store's chain items from HK and applies each one to the local
 * ZendeTra store, deleting items flagged Deleted and saving the rest. Before the loop, it fetches
 * the store's assortments and the ignore-existing flag from HK, and both are passed to SetItems
 * for every item. Each item the local store reports as applied is checked in at HK. A failing item
 * is logged and skipped, and unlike the booking and customer syncs, no settings are saved.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using BRILEVIO.Models;
using BRILEVIO.Models.Assortment;
using BRILEVIO.Models.Items;
using PCKassaAPI;
using ZendeTra;
using RestSharp;

#endregion

namespace HKService.Classes
{
    internal class SyncChainItems
    {
        private readonly IZendeTra _brilevio;
        private readonly Store _store;
        private readonly ErrorLogger _el;
        private readonly ClientSettings _cs;
        private readonly ServerSettings _ss;
        private readonly HkLoginSettings _login;
        private RestClient _restClient;

        public SyncChainItems(Store store, ClientSettings settings, ServerSettings ss, HkLoginSettings login)
        {
            _store = store;
            _cs = settings;
            _ss = ss;
            _login = login;

            _brilevio = new ZendeTra.ZendeTra(_cs.Server, _cs.Catalog, _cs.Password);
            _restClient = HkLogin.CreateClient(_ss.WebDir, _login.UserName, _login.Password, _store.Id);
            _el = new ErrorLogger(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\PCKassaHKService\\SyncChainItemsClass.txt", _restClient, _store.Id, _ss.LicenseKey);
        }

        public void Sync()
        {
            _el.LogSeperator(_cs.DetailedLoggingEnabled);
            _el.LogInfo("Synchronizing all ChainItems...", _cs.DetailedLoggingEnabled);

            // lastUpdate is always DateTime.MinValue, so every item is requested; the date goes
            // into the query in the current culture's default string form.
            var cmdItems = new RestRequest
            {
                Method = Method.GET,
                Resource = "/chainitems/get/?storeId=" + _store.Id + "&lastUpdate=" + DateTime.MinValue,
                RequestFormat = DataFormat.Json,
            };

            var response1 = _restClient.Execute<List<ChainItem>>(cmdItems);
            // Only OK is processed; an OK with a null or empty list does nothing and logs nothing.
            if (response1.StatusCode == HttpStatusCode.OK)
            {
                var storeItems = response1.Data;
                if (storeItems != null && storeItems.Any())
                {
                    _el.LogInfo("Number of ChainItems to sync: " + storeItems.Count, _cs.DetailedLoggingEnabled);

                    //Get all assortments
                    var cmdStoreAssrt = new RestRequest
                    {
                        Method = Method.GET,
                        Resource = "/StoreAssortment/get/?storeid=" + _store.Id,
                        RequestFormat = DataFormat.Json,
                    };

                    //Get all assortments in store
                    var result = _restClient.Execute<List<StoreAssortments>>(cmdStoreAssrt);
                    // Only whether Data holds at least one entry is looked at; the status of this
                    // response is not read.
                    var storeAssortmentList = result.Data;
                    // Decides whether SetItems receives the assortment list or null.
                    var storeAssortments = false;
                    if (storeAssortmentList != null && storeAssortmentList.Any())
                    {
                        storeAssortments = true;
                    }

                    try
                    {
                        // Replaces the client used for the two fetches above; the check-ins below
                        // go through this new one.
                        _restClient = HkLogin.CreateClient(_ss.WebDir, _login.UserName, _login.Password, _store.Id);
                        var ignoreExisting = false;
                        var requestIgnoreExisting = new RestRequest()
                        {
                            Method = Method.GET,
                            Resource = "/ChainItems/GetIgnoreAttribute",
                            RequestFormat = DataFormat.Json
                        };
                        var responseIgnoreExisting = _restClient.Execute<ChainItemIgnoreAttribute>(requestIgnoreExisting);
                        // ignoreExisting stays false when the request returns no response or no
                        // body.
                        if (responseIgnoreExisting != null && responseIgnoreExisting.Data != null)
                        {
                            ignoreExisting = responseIgnoreExisting.Data.IgnoreExisting;
                        }

                        // Ignore setting from HK
                        foreach (var item in storeItems)
                        {
                            try
                            {
                                bool syncItemOk = false;

                                // Deleted items go to DeleteItem. The others are wrapped in a
                                // one-item list, so each item gets its own result and its own
                                // check-in.
                                if (item.Deleted)
                                {
                                    syncItemOk = _brilevio.DeleteItem(item, _cs.PcKassaDir);
                                }
                                else
                                {
                                    syncItemOk = _brilevio.SetItems(new List<ChainItem> { item }, _cs.PcKassaDir, storeAssortments ? storeAssortmentList : null, ignoreExisting);
                                }
                                
                                // Only items the local store reports as applied are checked in; a
                                // failed item gets no check-in.
                                if (syncItemOk)
                                {
                                    //Confirmed changed to HK
                                    var requestCheckInChainItem = new RestRequest
                                    {
                                        Method = Method.GET,
                                        Resource = string.Format("/ChainItems/CheckIn?id={0}&storeId={1}", item.Id, _store.Id),
                                        RequestFormat = DataFormat.Json
                                    };
                                    // Check-in is started with ExecuteAsync and an empty callback
                                    // (RestSharp calls the callback, so null would fail on its
                                    // thread), so its result is never checked and the loop does
                                    // not wait for it.
                                    _restClient.ExecuteAsync(requestCheckInChainItem, (r, h) => { });
                                }
                            }
                            catch (Exception ex)
                            {
                                // One failing item is logged with its id, and the loop goes on.
                                _el.LogError(ex, "ChainItem sync BRILEVIO error, Chain item id: " + item.Id, _cs.DetailedLoggingEnabled);
                            }

                        }

                        // Reports the number of items received, not the number that succeeded.
                        _el.LogInfo("Number of ChainItems synced: " + storeItems.Count, _cs.DetailedLoggingEnabled);
                    }
                    catch (Exception ex)
                    {
                        _el.LogError(ex, "SyncChainItems", _cs.DetailedLoggingEnabled);
                    }
                }
            }
            else
            {
                // NotFound logs and returns. Any other status is logged with its description under
                // LoggingEnabled rather than the detailed flag.
                if (response1.StatusCode == HttpStatusCode.NotFound)
                {
                    _el.LogInfo("No ChainItems found.", _cs.DetailedLoggingEnabled);
                    return;
                }
                else
                {
                    _el.LogInfo(string.Format("Unknown status (code {0})", response1.StatusDescription), _cs.LoggingEnabled);
                }
            }

            
        }
    }
}
