/*
 * Copies store departments and store items from the local ZendeTra source to the HK web service,
 * and can also push the items from particular receipts or invoices, or items the service lacks.
 * Departments and items are sent in POST batches of 100 taken with Page. The loops start at page 1
 * and stop at the first empty page. The sync timestamps and the first-start flag live in the
 * shared ClientSettings. SyncDepartments and SyncItems decide between a full and a partial pull
 * from those values, advance them, and then save them through SettingsHandler. The other public
 * methods each log to their own file and send to the existing or a freshly built client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRILEVIO.Models;
using ZendeTra;
using RestSharp;

namespace HKService.Classes
{
    public class SyncItemsAndDepartments
    {
        private readonly IZendeTra _brilevio;
        private readonly Store _store;
        private readonly ErrorLogger _el;
        private readonly ClientSettings _cs;
        private readonly ServerSettings _ss;
        private readonly HkLoginSettings _login;
        private RestClient _restClient;

        /// <summary>
        /// Departments are synced before items, and each step saves the settings itself, so a
        /// failure in SyncItems does not undo the department timestamps.
        /// </summary>
        public void StartSyncing()
        {
            SyncDepartments();
            SyncItems();
        }

        /// <summary>
        /// The class-wide logger keeps the client made here. Later methods replace _restClient, but
        /// that does not change the logger's reference.
        /// </summary>
        public SyncItemsAndDepartments(Store store, ClientSettings cs, ServerSettings ss, HkLoginSettings login)
        {
            _store = store;
            _brilevio = new ZendeTra.ZendeTra(cs.Server, cs.Catalog, cs.Password);
            _cs = cs;
            _ss = ss;
            this._login = login;
            _restClient = HkLogin.CreateClient(_ss.WebDir, _login.UserName, _login.Password, _store.Id);
            _el = new ErrorLogger(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\PCKassaHKService\SyncItemsAndDepartmentsClass.txt", _restClient, store.Id, this._ss.LicenseKey);
        }

        /// <summary>
        /// A full pull happens when at least an hour has passed since the last full one, and a
        /// partial pull of changed departments happens otherwise.
        /// </summary>
        public void SyncDepartments()
        {
            List<StoreDepartment> stores = null;
            _el.LogSeperator(_cs.DetailedLoggingEnabled);
            // Example: last full sync at 10:00 UTC and now 11:05 gives 1.08 hours, so the full
            // branch runs; at 10:40 it gives 0.67 and the partial branch runs. A never-set
            // MinValue always gives the full branch.
            if ((DateTime.UtcNow - _cs.LastFullDepartmentSync).TotalHours >= 1.0)
            {
                _el.LogInfo("Synchronizing all departments...", _cs.DetailedLoggingEnabled);

                try
                {
                    stores = _brilevio.GetDepartments(_store);
                    // Both timestamps move only after the fetch returns, so a throwing fetch
                    // leaves them for the next attempt. A later failure while posting does not
                    // roll them back.
                    _cs.LastFullDepartmentSync = DateTime.UtcNow;
                    _cs.LastPartialDepartmentSync = DateTime.UtcNow;

                }
                catch (Exception ex)
                {
                    _el.LogError(ex, "Could not get departments!", _cs.DetailedLoggingEnabled);
                }
            }
            else
            {
                // An unset timestamp is replaced with a look-back of 14 days, not a full pull.
                if (_cs.LastPartialDepartmentSync <= DateTime.MinValue)
                {
                    _el.LogInfo("LastPartialDepartmentSync variable not set, setting to default value.", _cs.DetailedLoggingEnabled);
                    _cs.LastPartialDepartmentSync = DateTime.UtcNow.AddDays(-14);
                }
                try
                {
                    _el.LogInfo("Synchronizing StoreDepartments since last partial sync.", _cs.DetailedLoggingEnabled);
                    stores = _brilevio.GetLatestChangedDepartments(_cs.LastPartialDepartmentSync, _store);
                    _cs.LastPartialDepartmentSync = DateTime.UtcNow;
                }
                catch (Exception ex)
                {
                    _el.LogError(ex, "Could not get departments!", _cs.DetailedLoggingEnabled);
                }
            }
            if (stores != null)
            {
                _restClient = HkLogin.CreateClient(_ss.WebDir, _login.UserName, _login.Password, _store.Id);
                try
                {
                    var i = 1;
                    // Pages are numbered from 1. The count logged below is the size of this first
                    // page only, so it is at most 100.
                    var data = stores.Page(i, 100).ToList();
                    _el.LogInfo("Number of StoreDepartments to sync: " + data.Count, _cs.DetailedLoggingEnabled);

                    // Each loop pass posts one page and fetches the next. An empty stores list
                    // skips the loop and posts nothing.
                    while (data.Count > 0)
                    {
                        var request = new RestRequest(Method.POST) { Resource = "/StoreDepartments/Post", RequestFormat = DataFormat.Json };

                        request.AddBody(data);

                        var response = _restClient.Execute(request);
                        _el.LogInfo("Controller response: " + response.Content, _cs.DetailedLoggingEnabled);
                        _el.LogInfo("Number of StoreDepartments synced: " + data.Count, _cs.DetailedLoggingEnabled);
                        
                        i++;
                        data = stores.Page(i, 100).ToList();

                    }
                }
                catch (Exception ex)
                {
                    _el.LogError(string.Format(ex.Message, "SyncDepartments"), _cs.DetailedLoggingEnabled);
                }
            }
            else
            {
                _el.LogInfo("No StoreDepartments found.", _cs.DetailedLoggingEnabled);
            }
            _el.LogSeperator(_cs.DetailedLoggingEnabled);
            // Runs whether or not the fetch or the posts succeeded, and saves whatever timestamps
            // were set above.
            SettingsHandler.SaveSettings(_cs, "SyncDepartments     ", this._ss, this._login);
        }
        /// <summary>
        /// On first start it pulls every item. Otherwise it pulls the items whose data changed or
        /// whose stock history has entries since the stored timestamps.
        /// </summary>
        public void SyncItems()
        {
            List<StoreItem> storeItems = null;
            // These copies let a failed POST restore the settings, so the next run repeats the
            // same window.
            bool prevFistStart = _cs.FistStart;
            DateTime prevFullItemSync = _cs.LastFullItemSync;
            DateTime prevPartialItemSync = _cs.LastPartialItemSync;
            DateTime prevStockHistorySync = _cs.LastStockHistorySync;
            _el.LogSeperator(_cs.DetailedLoggingEnabled);
            if (_cs.FistStart)
            {
                _el.LogInfo("Synchronising all StoreItems...", _cs.DetailedLoggingEnabled);
                try
                {
                    storeItems = _brilevio.GetItems(_store);
                    _cs.FistStart = false;
                    _cs.LastFullItemSync = DateTime.UtcNow;
                    _cs.LastPartialItemSync = DateTime.UtcNow;
                    // The 1901 date makes the next partial run ask for stock history from that
                    // date onward.
                    _cs.LastStockHistorySync = new DateTime(1901, 1, 1, 0, 0, 0);
                }
                catch (Exception ex)
                {
                    _el.LogError(ex, "Synchronising StoreItems", _cs.DetailedLoggingEnabled);
                }
            }
            else
            {
                // The partial branch has no try/catch, so an exception from the ID or item queries
                // leaves the method before the settings are saved.
                if (_cs.LastPartialItemSync <= DateTime.MinValue)
                {
                    _el.LogInfo("LastPartialItemSync variable not set, setting it to default value.", _cs.DetailedLoggingEnabled);
                    _cs.LastPartialItemSync = DateTime.UtcNow.AddDays(-14);
                }
                if (_cs.LastStockHistorySync <= DateTime.MinValue)
                {
                    _el.LogInfo("LastStockHistorySync variable not set, setting it to default value.", _cs.DetailedLoggingEnabled);
                    _cs.LastStockHistorySync = new DateTime(1901, 1, 1, 0, 0, 0);
                }
                _el.LogInfo("Syncronising StoreItems since last partial sync", _cs.DetailedLoggingEnabled);
                // The start time is captured before querying, and both timestamps are set to it
                // afterwards. Changes made while this run is querying therefore fall inside the
                // next window.
                DateTime syncStart = DateTime.UtcNow;
                List<int> itemIds = _brilevio.GetLatestChangedItemIds(_cs.LastPartialItemSync, _store);
                if (itemIds != null)
                {
                    // Merges the two ID lists. The same item can appear in both, and the Distinct
                    // below removes the duplicates.
                    itemIds.AddRange(_brilevio.GetLatestStockHistoryItemIds(_cs.LastStockHistorySync, _store));
                }
                else
                {
                    itemIds = _brilevio.GetLatestStockHistoryItemIds(_cs.LastStockHistorySync, _store);
                }
                if (itemIds.Any())
                {
                    // Example: changed IDs {3, 7} plus stock-history IDs {7, 9} gives {3, 7, 9}.
                    // The items are then fetched 100 IDs per query.
                    List<int> itemIdsInt = itemIds.Select(x => x).Distinct().ToList();

                    storeItems = new List<StoreItem>();

                    var i = 1;
                    var page = itemIdsInt.Page(i, 100).ToList();

                    while (page.Any())
                    {
                        storeItems.AddRange(_brilevio.GetItems(_store, page));
                        i++;
                        page = itemIdsInt.Page(i, 100).ToList();
                    }

                }
                // Reached even when no IDs were found, so an empty partial run still moves the
                // window forward.
                _cs.LastPartialItemSync = syncStart;
                _cs.LastStockHistorySync = syncStart;
            }
            // Stays null after a failed first-start fetch or an empty partial run, and then only
            // "No items found." is logged.
            if (storeItems != null)
            {
                _restClient = HkLogin.CreateClient(_ss.WebDir, _login.UserName, _login.Password, _store.Id);
                var i = 1;

                var data = storeItems.Page(i, 100).ToList();

                _el.LogInfo("Number of items to sync: " + storeItems.Count(), _cs.DetailedLoggingEnabled);
               
                while (data.Count > 0)
                {
                    var request = new RestRequest(Method.POST) { Resource = "StoreItems/Post", RequestFormat = DataFormat.Json };

                    request.AddBody(data);

                    var response = _restClient.Execute(request);
                    _el.LogInfo(response.Content, _cs.DetailedLoggingEnabled);
                    // A transport failure or any status outside 200–299 counts as failure. For
                    // example, 404 and 500 both restore the saved flag and timestamps. The loop
                    // still goes on to the following pages.
                    if (response.ResponseStatus != ResponseStatus.Completed || (int)response.StatusCode < 200 || (int)response.StatusCode >= 300)
                    {
                        _el.LogError("Could not post StoreItems: " + response.StatusCode, _cs.DetailedLoggingEnabled);
                        _cs.FistStart = prevFistStart;
                        _cs.LastFullItemSync = prevFullItemSync;
                        _cs.LastPartialItemSync = prevPartialItemSync;
                        _cs.LastStockHistorySync = prevStockHistorySync;
                    }
                    i++;
                    data = storeItems.Page(i, 100).ToList();

                }
            }
            else
            {
                _el.LogInfo("No items found.", _cs.DetailedLoggingEnabled);
            }
            _el.LogSeperator(_cs.DetailedLoggingEnabled);
            // Saves the restored values after a failure, or the advanced ones after success.
            SettingsHandler.SaveSettings(_cs, "SyncItems           ", this._ss, this._login);

        }

        /// <summary>
        /// Pushes, 100 at a time, the items that GetItemsOnLatestReciepts returns for the given
        /// receipt number. Nothing here is caught, so exceptions reach the caller.
        /// </summary>
        public void SendItemsOnLatestReciepts(Store store, int recieptnumber)
        {
            // The logger is built with the client as it stands before the rebuild below.
            var el = new ErrorLogger(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\PCKassaHKService\SendItemsOnLatestReciepts.txt", _restClient, store.Id, this._ss.LicenseKey);
            el.LogInfo("Getting items on latest reciepts from database...", _cs.DetailedLoggingEnabled);
            List<StoreItem> storeItems = _brilevio.GetItemsOnLatestReciepts(store, recieptnumber);
            if (storeItems != null && storeItems.Count > 0)
            {
                // The client is built with the instance's store ID, while the query above uses the
                // store passed in.
                _restClient = HkLogin.CreateClient(_ss.WebDir, _login.UserName, _login.Password, _store.Id);
                el.LogInfo(string.Format("Fetched items: {0}", storeItems.Count), _cs.DetailedLoggingEnabled);
                
                var i = 1;

                var data = storeItems.Page(i, 100).ToList();

                while (data.Any())
                {
                    var request = new RestRequest(Method.POST) { Resource = "StoreItems/Post", RequestFormat = DataFormat.Json };

                    request.AddBody(data);

                    var response = _restClient.Execute(request);

                    // On the first page of 250 items this logs "(100/250): " followed by the
                    // response body.
                    el.LogInfo("(" + (i*100) + "/" + storeItems.Count() + "): " + response.Content, _cs.DetailedLoggingEnabled);
                    i++;
                    data = storeItems.Page(i, 100).ToList();
                }
            }
            else
            {
                el.LogInfo("No items found...", _cs.DetailedLoggingEnabled);
            }
        }

        /// <summary>
        /// Sends the items of a single receipt in one POST without paging, using the current client
        /// without rebuilding it.
        /// </summary>
        public void SendItemsOnReciept(Store store, int recieptnumber)
        {
            try
            {
                var el = new ErrorLogger(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\PCKassaHKService\SendItemsOnReciept.txt", _restClient, store.Id, this._ss.LicenseKey);
                List<StoreItem> storeItems = _brilevio.GetItemsOnReciept(store, recieptnumber);
                if (storeItems != null && storeItems.Count > 0)
                {
                    el.LogInfo(string.Format("Found {0} items on reciept {1}", storeItems.Count, recieptnumber), _cs.DetailedLoggingEnabled);

                    var request = new RestRequest(Method.POST) { Resource = "StoreItems/Post", RequestFormat = DataFormat.Json };

                    request.AddBody(storeItems);

                    var response = _restClient.Execute(request);
                    // A missing response or body is logged as an error. The HTTP status is not
                    // checked.
                    if (response != null && response.Content != null)
                    {
                        el.LogInfo(response.Content, _cs.DetailedLoggingEnabled);
                    }
                    else
                    {
                        el.LogError("The response or the content was null for reciept " + recieptnumber, _cs.DetailedLoggingEnabled);
                    }

                }
                else
                {
                    el.LogInfo(string.Format("No items found on reciept {0}", recieptnumber), _cs.DetailedLoggingEnabled);
                }
            }
            catch (Exception ex)
            {
                // Logs to the class-wide logger, because the per-call logger is scoped inside the
                // try block.
                _el.LogError(ex, "SendItemsOnReciept", _cs.DetailedLoggingEnabled);
            }
        }

        /// <summary>
        /// Same flow as SendItemsOnLatestReciepts, but for invoices, with only the response body
        /// logged for each page.
        /// </summary>
        public void SendItemsOnLatestInvoices(Store store, int invoiceNumber)
        {
            var el = new ErrorLogger(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\PCKassaHKService\SendItemsOnLatestInvoices.txt", _restClient, store.Id, this._ss.LicenseKey);
            el.LogInfo("Getting items on latest invoices...", _cs.DetailedLoggingEnabled);
            List<StoreItem> storeItems = _brilevio.GetItemsOnLatestInvoices(store, invoiceNumber);

            if (storeItems != null && storeItems.Count > 0)
            {
                _restClient = HkLogin.CreateClient(_ss.WebDir, _login.UserName, _login.Password, _store.Id);

                el.LogInfo(string.Format("Fetched items: {0}", storeItems.Count), _cs.DetailedLoggingEnabled);

                var i = 1;

                var data = storeItems.Page(i, 100).ToList();

                while (data.Any())
                {
                    var request = new RestRequest(Method.POST) { Resource = "StoreItems/Post", RequestFormat = DataFormat.Json };

                    request.AddBody(data);

                    var response = _restClient.Execute(request);

                    el.LogInfo(response.Content, _cs.DetailedLoggingEnabled);
                    i++;
                    data = storeItems.Page(i, 100).ToList();
                }

            }
            else
            {
                el.LogInfo("No items found.", _cs.DetailedLoggingEnabled);
            }
        }

        /// <summary>
        /// Same flow as SendItemsOnReciept, but for a single invoice number.
        /// </summary>
        public void SendItemsOnInvoice(Store store, int invoiceNumber)
        {
            try
            {
                var el = new ErrorLogger(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\PCKassaHKService\SendItemsOnInvoice.txt", _restClient, store.Id, this._ss.LicenseKey);
                List<StoreItem> storeItems = _brilevio.GetItemsOnInvoice(store, invoiceNumber);
                if (storeItems != null && storeItems.Count > 0)
                {
                    el.LogInfo(string.Format("Found {0} items on invoice {1}", storeItems.Count, invoiceNumber), _cs.DetailedLoggingEnabled);

                    var request = new RestRequest(Method.POST) { Resource = "StoreItems/Post", RequestFormat = DataFormat.Json };

                    request.AddBody(storeItems);

                    var response = _restClient.Execute(request);
                    if (response != null && response.Content != null)
                    {
                        el.LogInfo(response.Content, _cs.DetailedLoggingEnabled);
                    }
                    else
                    {
                        el.LogError("The response or the content was null for invoice " + invoiceNumber, _cs.DetailedLoggingEnabled);
                    }

                }
                else
                {
                    el.LogInfo(string.Format("No items found on invoice {0}", invoiceNumber), _cs.DetailedLoggingEnabled);
                }
            }
            catch (Exception ex)
            {
                _el.LogError(ex, "SendItemsOnInvoice", _cs.DetailedLoggingEnabled);
            }
        }
        /// <summary>
        /// Asks the service which item IDs it holds for the store, then fetches and posts every
        /// locally known item whose ID is not among them.
        /// </summary>
        public void SyncMissingItems()
        {
            var el = new ErrorLogger(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\PCKassaHKService\SyncMissingItems.txt", _restClient, _store.Id, this._ss.LicenseKey);
            el.LogSeperator(_cs.DetailedLoggingEnabled);
            try
            {
                _restClient = HkLogin.CreateClient(_ss.WebDir, _login.UserName, _login.Password, _store.Id);

                var request = new RestRequest(Method.GET) { Resource = "StoreItems/GetItemId/?storeId=" + _store.Id, RequestFormat = DataFormat.Json };

                var response = _restClient.Execute<List<int>>(request);
                if (response != null && response.Data != null)
                {
                    el.LogInfo(string.Format("Fetched itemIDs from HK: {0} (distinct {1})", response.Data.Count, response.Data.Distinct().Count()), _cs.DetailedLoggingEnabled);

                    // Stays empty when the local ID list is null or empty, and then the post loop
                    // below does not run.
                    IEnumerable<int> missingIds = new List<int>();
                    var list = _brilevio.GetAllItemsIds(_store);
                    if (list != null && list.Any())
                    {
                        el.LogInfo(string.Format("Fetched itemIDs from PCKassa: {0} (distinct {1})", list.Count, list.Distinct().Count()), _cs.DetailedLoggingEnabled);

                        // Except yields each ID from list once, excluding those the service
                        // returned. For example, local {1, 2, 2, 5} and remote {2} give {1, 5}.
                        // The query is lazy and runs in the foreach.
                        missingIds = list.Except(response.Data);
                    }
                    var items = new List<StoreItem>();
                    foreach (var id in missingIds)
                    {
                        try
                        {
                            // Items are fetched one ID at a time. An ID whose fetch throws is
                            // logged and skipped, and the rest still go through.
                            items.AddRange(_brilevio.GetItemByItemId(_store, id));
                        }
                        catch (Exception ex)
                        {
                            el.LogError(ex, "SyncHandler GetItemByItemId(Store, ItemId)", _cs.DetailedLoggingEnabled);
                        }
                    }

                    _restClient = HkLogin.CreateClient(_ss.WebDir, _login.UserName, _login.Password, _store.Id);
                    var i = 1;
                    var data = items.Page(i, 100).ToList();
                    el.LogInfo("Number of items to sync: " + items.Count, _cs.DetailedLoggingEnabled);

                    while (data.Count > 0)
                    {
                        var request2 = new RestRequest(Method.POST) { Resource = "StoreItems/Post", RequestFormat = DataFormat.Json };

                        request2.AddBody(data);

                        var response2 = _restClient.Execute(request2);
                        el.LogInfo(response2.Content, _cs.DetailedLoggingEnabled);
                        i++;
                        data = items.Page(i, 100).ToList();
                    }
                }
                else if (response != null && response.Content != null)
                {
                    el.LogError("Could not fetch itemIDs from HK. Response: " + response.Content, _cs.DetailedLoggingEnabled);
                }
                else
                {
                    el.LogError("Could not fetch itemIDs from HK and response was NULL", _cs.DetailedLoggingEnabled);
                }

            }
            catch (Exception ex)
            {
                el.LogError(ex, "SyncHandler CheckForMissingItems", _cs.DetailedLoggingEnabled);
            }
            finally
            {
                // The closing separator is written on every path, including exceptions.
                el.LogSeperator(_cs.DetailedLoggingEnabled);
            }
            

        }
    }
}
