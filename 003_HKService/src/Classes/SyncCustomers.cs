/*
 * Sends the store's local customers to HK in pages of 100. A full sync of all customers runs when
 * 14 or more days have passed since LastFullCustomerSync. Otherwise, only customers changed since
 * LastPartialCustomerSync are sent. The times are advanced as soon as the local fetch succeeds,
 * before anything is posted, and are saved with the settings at the end of Sync.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Linq;
using BRILEVIO.Models;
using ZendeTra;
using RestSharp;

#endregion

namespace HKService.Classes
{
    internal class SyncCustomers
    {
        private readonly IZendeTra _brilevio;
        private readonly Store _store;
        private readonly ErrorLogger _el;
        private readonly ClientSettings _cs;
        private readonly ServerSettings _ss;
        private readonly HkLoginSettings _login;
        private RestClient _restClient;

        public SyncCustomers(Store store, ClientSettings settings, ServerSettings ss, HkLoginSettings login)
        {
            _store = store;
            _cs = settings;
            _ss = ss;
            _login = login;
            _brilevio = new ZendeTra.ZendeTra(_cs.Server, _cs.Catalog, _cs.Password);

            _restClient = HkLogin.CreateClient(_ss.WebDir, _login.UserName, _login.Password, _store.Id);
            _el = new ErrorLogger(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\PCKassaHKService\\SyncCustomersClass.txt", _restClient, store.Id, _ss.LicenseKey);
        }

        public void Sync()
        {
            List<StoreCustomer> customers = null;
            _el.LogSeperator(_cs.DetailedLoggingEnabled);

            //If is more than 14 days since last full sync
            if ((DateTime.UtcNow - _cs.LastFullCustomerSync).TotalDays >= 14)
            {
                // Reached when 14 or more days have passed; for example, a last full sync 15 days
                // ago qualifies, and so does an unset LastFullCustomerSync at DateTime.MinValue.
                _el.LogInfo("Synchronizing all customers...", _cs.DetailedLoggingEnabled);
                try
                {
                    customers = _brilevio.GetCustomers(_store);
                    // Both times move forward because a full sync also covers the partial window.
                    _cs.LastFullCustomerSync = DateTime.UtcNow;
                    _cs.LastPartialCustomerSync = DateTime.UtcNow;
                }
                catch (Exception ex)
                {
                    _el.LogError(ex, "Could not get customers!", _cs.DetailedLoggingEnabled);
                }
            }
            else
            {
                // An unset partial time falls back to now minus 14 days.
                if (_cs.LastPartialCustomerSync <= DateTime.MinValue)
                {
                    _el.LogInfo("LastPartialCustomerSync variable not set, setting to default value.", _cs.DetailedLoggingEnabled);
                    _cs.LastPartialCustomerSync = DateTime.UtcNow.AddDays(-14);
                }
                try
                {
                    // The window starts at the previous partial time, which is then replaced with
                    // the current time.
                    customers = _brilevio.GetLatestChangedCustomers(_cs.LastPartialCustomerSync, _store);
                    _cs.LastPartialCustomerSync = DateTime.UtcNow;
                    _el.LogInfo("Synchronizing StoreCustomers since last partial sync.", _cs.DetailedLoggingEnabled);

                }
                catch (Exception ex)
                {
                    _el.LogError(ex, "Could not get customers!", _cs.DetailedLoggingEnabled);
                }
            }

            if (customers != null)
            {
                try
                {
                    _restClient = HkLogin.CreateClient(_ss.WebDir, _login.UserName, _login.Password, _store.Id);
                    var page = 1;
                    var count = 0;
                    // Each loop pass posts the current page of up to 100 customers and then asks
                    // for the next page number; the loop ends when a page comes back empty.
                    var sentCustomers = customers.Page(page, 100).ToList();
                    _el.LogInfo("Number of StoreCustomers to sync: " + customers.Count, _cs.DetailedLoggingEnabled);

                    while (sentCustomers.Count > 0)
                    {
                        var request = new RestRequest
                            {
                                Method = Method.POST,
                                Resource = "/storecustomer/Post",
                                RequestFormat = DataFormat.Json
                            };
                        request.AddBody(sentCustomers);

                        // The response body is logged with a running count; for example, 250
                        // customers log 100/250, 200/250 and 250/250.
                        var response = _restClient.Execute(request);
                        count += sentCustomers.Count;
                        _el.LogInfo("(" + count + "/" + customers.Count() + "): " + response.Content, _cs.DetailedLoggingEnabled);
                        page++;
                        sentCustomers = customers.Page(page, 100).ToList();
                    }
                }
                catch (Exception ex)
                {
                    _el.LogError(ex, "SyncCustomers", _cs.DetailedLoggingEnabled);
                }
            }
            else
            {
                _el.LogInfo("No StoreCustomers found.", _cs.DetailedLoggingEnabled);
            }

            _el.LogSeperator(_cs.DetailedLoggingEnabled);

            // Runs even when fetching or posting failed, so the advanced times are saved either
            // way.
            SettingsHandler.SaveSettings(_cs, "SyncCustomers       ", _ss, _login);
        }
    }
}
