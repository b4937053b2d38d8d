/*
 * Runs a store's background synchronization between the local data source behind _brilevio and a
 * remote REST server, with one System.Timers.Timer for each kind of data. The constructor fetches
 * the server's copy of the client settings. Only when that fetch succeeds does it create the
 * periodic timers, all disabled, with minute intervals taken from the settings or from a fallback
 * when a setting is zero. StartupSync arms a two-second timer whose handler runs a full initial
 * sync and then starts the periodic timers. Most handlers stop their own timer, build a fresh
 * worker from the shared store, settings and login, run it, and restart the timer in finally.
 * _restClient and _clientSettings are shared state: session checks replace the client after a new
 * login and the heartbeat replaces the settings, so later ticks see the new values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using BRILEVIO.Models;
using ZendeTra;
using RestSharp;
using RestSharp.Contrib;
using System.Timers;
using System.Net;
using System.Configuration.Install;

namespace HKService.Classes
{
    /// <summary>
    /// Owns the timers and the shared REST client for one store. Timer handlers run on thread pool
    /// threads, so several handlers can run at once, and all of them read the same _restClient and
    /// _clientSettings fields.
    /// </summary>
    class SyncHandler
    {
        /// <summary>
        /// Shared by every handler. The boolean passed with each log call is a settings flag:
        /// DetailedLoggingEnabled for routine messages, LoggingEnabled for some errors and cookie
        /// renewals, and false for startup errors.
        /// </summary>
        private readonly ErrorLogger _el;
        /// <summary>
        /// Not readonly: the constructor swaps in the server's copy and HeartBeat may replace it
        /// later. Each tick passes the current reference to the new workers it builds.
        /// </summary>
        private ClientSettings _clientSettings;
        private readonly ServerSettings _serverSettings;
        private readonly HkLoginSettings _login;
        private readonly Store _store;
        /// <summary>
        /// Local data source used for invoice and receipt numbers, single sales, existence checks
        /// and table upgrades.
        /// </summary>
        private readonly IZendeTra _brilevio;

        /// <summary>
        /// Periodic timers, each created disabled in the constructor and started at the end of
        /// StartStartupSync. Their intervals are fixed when they are created and are not recomputed
        /// when HeartBeat refreshes the settings.
        /// </summary>
        private Timer _invoiceSalesLoggingTimer;
        private Timer _checkRecieptsTimer;
        private Timer _checkMissingInvoicesTimer;
        private Timer _updateServiceTimer;
        /// <summary>
        /// Two-second timer created by StartupSync and stopped once the initial sync finishes.
        /// </summary>
        private Timer _startupTimer;
        private Timer _checkSession;
        private Timer _departmentsTimer;
        private Timer _customersTimer;
        private Timer _suppliersTimer;
        private Timer _chainItemsTimer;
        private Timer _bookingsTimer;
        private Timer _checkMissingItemsTimer;
        private Timer _bookingCalendarResourceTimer;
        private Timer _bookingCalendarResourceScheduleTimer;
        private Timer _deliveryNotesTimer;
        private Timer _discountGroupsTimer;
        private Timer _heartBeatTimer;
        private Timer _temporaryPricesTimer;
        private Timer _storeUsersTimer;
        private Timer _htmlpagesTimer;

        /// <summary>
        /// Replaced whenever a session check logs in again, so code reads the field at the moment
        /// of each call rather than keeping its own copy.
        /// </summary>
        private RestClient _restClient;
        /// <summary>
        /// Set before the startup work begins, so startup-timer ticks that arrive every two seconds
        /// while the initial sync runs return without repeating it.
        /// </summary>
        private bool _startupStarted;

        /// <summary>
        /// Stores the dependencies, then replaces the given client settings with the server's copy,
        /// found by the given settings' license key. The given settings are kept, and none of the
        /// periodic timers are created, when the request fails, returns no data or returns data
        /// without a license key.
        /// </summary>
        public SyncHandler(string pathToLog, ClientSettings clientSettings, RestClient restClient, Store store, IZendeTra brilevio, ServerSettings serversettings, HkLoginSettings login)
        {
            _el = new ErrorLogger(pathToLog, restClient, store.Id, serversettings.LicenseKey);

            _clientSettings = clientSettings;
            _serverSettings = serversettings;
            _store = store;
            _restClient = restClient;
            _brilevio = brilevio;
            _login = login;
            
            //Getting current client settings
            var csRequest = new RestRequest { Method = Method.GET, Resource = "/clientsettings/getbylicensekey/?licensekey=" + HttpUtility.UrlEncode(_clientSettings.LicenseKey), RequestFormat = DataFormat.Json };
            // The license key is URL-encoded because it goes into the query string. Execute<T>
            // deserializes the JSON body into ClientSettings and exposes it as Data.
            var csResult = _restClient.Execute<ClientSettings>(csRequest);

            // Data without a LicenseKey is treated the same as no usable settings record.
            if (csResult != null && csResult.Data != null && csResult.Data.LicenseKey != null)
            {
                _clientSettings = csResult.Data;

                // Every timer follows the same pattern: a setting in minutes, where zero means use
                // the fallback, converted by MinutesToMilliseconds. For example, heartBeatTimer 0
                // gives 15 minutes (900000 ms) and 4 gives 240000 ms. Enabled is false so nothing
                // fires before StartStartupSync.
                _heartBeatTimer = new Timer
                {
                    Interval = MinutesToMilliseconds(_clientSettings.heartBeatTimer == 0 ? 15 : _clientSettings.heartBeatTimer),
                    Enabled = false
                };
                _heartBeatTimer.Elapsed += HeartBeat;

                _invoiceSalesLoggingTimer = new Timer
                {
                    Interval = MinutesToMilliseconds(_clientSettings.invoiceSalesLoggingTimer == 0 ? 30 : _clientSettings.invoiceSalesLoggingTimer),
                    Enabled = false
                };
                _invoiceSalesLoggingTimer.Elapsed += InvoiceSalesLogging;

                // Receipt and missing-invoice checks fall back to 3 minutes. Only bookings and
                // resource schedules have a shorter fallback, at 1 minute.
                _checkRecieptsTimer = new Timer
                {
                    Interval = MinutesToMilliseconds(_clientSettings.checkRecieptsTimer == 0 ? 3 : _clientSettings.checkRecieptsTimer),
                    Enabled = false
                };
                _checkRecieptsTimer.Elapsed += CheckReciepts;

                _checkMissingInvoicesTimer = new Timer
                {
                    Interval = MinutesToMilliseconds(_clientSettings.checkMissingInvoicesTimer == 0 ? 3 : _clientSettings.checkMissingInvoicesTimer),
                    Enabled = false
                };
                _checkMissingInvoicesTimer.Elapsed += CheckForMissingInvoices;

                _updateServiceTimer = new Timer
                {
                    Interval = MinutesToMilliseconds(_clientSettings.updateServiceTimer == 0 ? 15 : _clientSettings.updateServiceTimer),
                    Enabled = false
                };
                _updateServiceTimer.Elapsed += UpdateService;

                // Handled by the event-handler overload of CheckSession, which keeps logging in
                // again until the server stops answering Unauthorized.
                _checkSession = new Timer
                {
                    Interval = MinutesToMilliseconds(_clientSettings.checkSession == 0 ? 5 : _clientSettings.checkSession),
                    Enabled = false
                };
                _checkSession.Elapsed += CheckSession;

                _departmentsTimer = new Timer()
                {
                    Interval = MinutesToMilliseconds(_clientSettings.departmentsTimer == 0 ? 60 : _clientSettings.departmentsTimer),
                    Enabled = false
                };
                _departmentsTimer.Elapsed += SyncDepartments;

                _customersTimer = new Timer()
                {
                    Interval = MinutesToMilliseconds(_clientSettings.customersTimer == 0 ? 60 : _clientSettings.customersTimer),
                    Enabled = false
                };
                _customersTimer.Elapsed += SyncCustomers;

                _suppliersTimer = new Timer()
                {
                    Interval = MinutesToMilliseconds(_clientSettings.suppliersTimer == 0 ? 60 : _clientSettings.suppliersTimer),
                    Enabled = false
                };
                _suppliersTimer.Elapsed += SyncSuppliers;

                _chainItemsTimer = new Timer()
                {
                    Interval = MinutesToMilliseconds(_clientSettings.chainItemsTimer == 0 ? 5 : _clientSettings.chainItemsTimer),
                    Enabled = false
                };
                _chainItemsTimer.Elapsed += SyncChainItems;

                // Missing-item checks have the longest fallback: 120 minutes, or 7200000 ms.
                _checkMissingItemsTimer = new Timer()
                {
                    Interval = MinutesToMilliseconds(_clientSettings.checkMissingItemsTimer == 0 ? 120 : _clientSettings.checkMissingItemsTimer),
                    Enabled = false
                };
                _checkMissingItemsTimer.Elapsed += CheckForMissingItems;

                _bookingsTimer = new Timer()
                {
                    Interval = MinutesToMilliseconds(_clientSettings.bookingsTimer == 0 ? 1 : _clientSettings.bookingsTimer),
                    Enabled = false
                };
                _bookingsTimer.Elapsed += SyncBookings;

                _bookingCalendarResourceTimer = new Timer
                {
                    Interval = MinutesToMilliseconds(_clientSettings.bookingCalendarResourceTimer == 0 ? 30 : _clientSettings.bookingCalendarResourceTimer),
                    Enabled = false
                };
                _bookingCalendarResourceTimer.Elapsed += SyncResources;

                _bookingCalendarResourceScheduleTimer = new Timer
                {
                    Interval = MinutesToMilliseconds(_clientSettings.bookingCalendarResourceScheduleTimer == 0 ? 1 : _clientSettings.bookingCalendarResourceScheduleTimer),
                    Enabled = false
                };
                _bookingCalendarResourceScheduleTimer.Elapsed += SyncResourceSchedules;

                _deliveryNotesTimer = new Timer
                {
                    Interval = MinutesToMilliseconds(_clientSettings.deliveryNotesTimer == 0 ? 5 : _clientSettings.deliveryNotesTimer),
                    Enabled = false
                };
                _deliveryNotesTimer.Elapsed += SyncDeliveryNotes;

                _discountGroupsTimer = new Timer
                {
                    Interval = MinutesToMilliseconds(_clientSettings.discountGroupsTimer == 0 ? 15 : _clientSettings.discountGroupsTimer),
                    Enabled = false
                };
                _discountGroupsTimer.Elapsed += SyncDiscountGroups;

                _temporaryPricesTimer = new Timer
                {
                    Interval = MinutesToMilliseconds(_clientSettings.temporaryPricesTimer == 0 ? 15 : _clientSettings.temporaryPricesTimer),
                    Enabled = false
                };
                _temporaryPricesTimer.Elapsed += SyncTemporaryPrices;

                _storeUsersTimer = new Timer
                {
                    Interval = MinutesToMilliseconds(_clientSettings.storeUsersTimer == 0 ? 15 : _clientSettings.storeUsersTimer),
                    Enabled = false
                };
                _storeUsersTimer.Elapsed += SyncStoreUsers;

                // The startup handler flips this to true on its first tick.
                _startupStarted = false;
            }
        }

        /// <summary>
        /// Posts the current client settings to the server and, on 200 or 201, reads them back so
        /// that server-side changes reach later worker ticks. Any other status code, or a null
        /// response, leaves _clientSettings as it was. It then runs the Heartbeat worker with its
        /// timer stopped and restarts the timer in finally, so the next beat comes a full interval
        /// after this one ends.
        /// </summary>
        private void HeartBeat(object sender, ElapsedEventArgs e)
        {
            var client = new RestRequest { Method = Method.POST, Resource = "/clientsettings/post", RequestFormat = DataFormat.Json };
            client.AddBody(_clientSettings);
            var cs = _restClient.Execute<ClientSettings>(client);
            if (cs != null)
            {
                switch (cs.StatusCode)
                {
                    case HttpStatusCode.Created:
                    case HttpStatusCode.OK:
                        // The read-back is keyed by _serverSettings.LicenseKey. The result is
                        // adopted only when it carries a LicenseKey.
                        var c = new RestRequest { Method = Method.GET, Resource = "/clientsettings/GetByLicenseKey/?licensekey=" + HttpUtility.UrlEncode(_serverSettings.LicenseKey), RequestFormat = DataFormat.Json };
                        var cs1 = _restClient.Execute<ClientSettings>(c);
                        if (cs1 != null && cs1.Data != null && cs1.Data.LicenseKey != null)
                        {
                            _clientSettings = cs1.Data;
                        }
                        break;
                }
            }

            // This worker takes the store, server settings and login, but not the client settings.
            var w = new Heartbeat(_store, _serverSettings, _login);
            // Stopping the timer keeps its countdown from running during the sync, and Start in
            // finally begins a full new interval. Exceptions from Sync are not caught here, but
            // finally still restarts the timer, and System.Timers.Timer suppresses exceptions
            // thrown from an Elapsed handler.
            _heartBeatTimer.Stop();
            try
            {
                w.Sync();
            }
            finally
            {
                _heartBeatTimer.Start();
            }
        }

        /// <summary>
        /// Same stop, sync and restart pattern as HeartBeat. Building a new worker on each tick
        /// picks up the current _clientSettings.
        /// </summary>
        private void SyncDiscountGroups(object sender, ElapsedEventArgs e)
        {
            var w = new SyncDiscountGroups(_store, _clientSettings, _serverSettings, _login);
            _discountGroupsTimer.Stop();
            try
            {
                w.Sync();
            }
            finally
            {
                _discountGroupsTimer.Start();
            }
        }

        /// <summary>
        /// Temporary prices follow the same pattern. The worker is created before the timer stops,
        /// so a constructor failure skips both Stop and Start for this tick.
        /// </summary>
        private void SyncTemporaryPrices(object sender, ElapsedEventArgs e)
        {
            var w = new SyncTemporaryPrices(_store, _clientSettings, _serverSettings, _login);
            _temporaryPricesTimer.Stop();
            try
            {
                w.Sync();
            }
            finally
            {
                _temporaryPricesTimer.Start();
            }
        }

        /// <summary>
        /// Delivery notes sync through a fresh worker. The timer is restarted in finally even when
        /// Sync throws.
        /// </summary>
        private void SyncDeliveryNotes(object sender, ElapsedEventArgs e)
        {
            var w = new SyncDeliveryNotes(_store, _clientSettings, _serverSettings, _login);
            _deliveryNotesTimer.Stop();
            try
            {
                w.Sync();
            }
            finally
            {
                _deliveryNotesTimer.Start();
            }
        }

        /// <summary>
        /// Resource sync. The same worker type also runs once during the initial sync.
        /// </summary>
        private void SyncResources(object sender, ElapsedEventArgs e)
        {
            var sr = new SyncResource(_store, _clientSettings, _serverSettings, _login);
            _bookingCalendarResourceTimer.Stop();
            try
            {
                sr.Sync();
            }
            finally
            {
                _bookingCalendarResourceTimer.Start();
            }
        }

        /// <summary>
        /// Resource schedules sync on their own timer, which has a 1-minute fallback. They get no
        /// run during the initial sync.
        /// </summary>
        private void SyncResourceSchedules(object sender, ElapsedEventArgs e)
        {
            var sr = new SyncResourceSchedule(_store, _clientSettings, _serverSettings, _login);
            _bookingCalendarResourceScheduleTimer.Stop();
            try
            {
                sr.Sync();
            }
            finally
            {
                _bookingCalendarResourceScheduleTimer.Start();
            }
        }

        /// <summary>
        /// Supplier sync. Its first run happens during the initial sync; this handler then repeats
        /// it on the suppliers interval.
        /// </summary>
        private void SyncSuppliers(object sender, ElapsedEventArgs e)
        {
            var w = new SyncSuppliers(_store, _clientSettings, _serverSettings, _login);
            _suppliersTimer.Stop();
            try
            {
                w.Sync();
            }
            finally
            {
                _suppliersTimer.Start();
            }
        }

        /// <summary>
        /// Customer sync. Its first run happens during the initial sync; this handler then repeats
        /// it on the customers interval.
        /// </summary>
        private void SyncCustomers(object sender, ElapsedEventArgs e)
        {
            var w = new SyncCustomers(_store, _clientSettings, _serverSettings, _login);
            _customersTimer.Stop();
            try
            {
                w.Sync();
            }
            finally
            {
                _customersTimer.Start();
            }
        }

        private void SyncHtmlPages(object sender, ElapsedEventArgs e)
        {
            var w = new SyncHtmlPages(_store, _clientSettings, _serverSettings, _login);
            _htmlpagesTimer.Stop();
            try
            {
                w.Sync();
            }
            finally
            {
                _htmlpagesTimer.Start();
            }
        }

        /// <summary>
        /// One timer drives two steps in order on the same worker: departments, then items. If
        /// SyncDepartments throws, SyncItems is skipped for this tick, but the timer still
        /// restarts.
        /// </summary>
        private void SyncDepartments(object sender, ElapsedEventArgs e)
        {
            var w = new SyncItemsAndDepartments(_store, _clientSettings, _serverSettings, _login);
            _departmentsTimer.Stop();
            try
            {
                w.SyncDepartments();
                w.SyncItems();
            }
            finally
            {
                _departmentsTimer.Start();
            }
        }

        /// <summary>
        /// Chain item sync, with a 5-minute fallback interval.
        /// </summary>
        private void SyncChainItems(object sender, ElapsedEventArgs e)
        {
            var w = new SyncChainItems(_store, _clientSettings, _serverSettings, _login);
            _chainItemsTimer.Stop();
            try
            {
                w.Sync();
            }
            finally
            {
                _chainItemsTimer.Start();
            }
        }

        /// <summary>
        /// Booking sync, with a 1-minute fallback. Bookings get no run during the initial sync, so
        /// the first one happens a full interval after the timers start.
        /// </summary>
        private void SyncBookings(object sender, ElapsedEventArgs e)
        {
            var w = new SyncBookings(_store, _clientSettings, _serverSettings, _login);
            _bookingsTimer.Stop();
            try
            {
                w.Sync();
            }
            finally
            {
                _bookingsTimer.Start();
            }
        }

        /// <summary>
        /// Store user sync through the SyncUsers worker, with the same stop and restart handling.
        /// </summary>
        private void SyncStoreUsers(object sender, ElapsedEventArgs e)
        {
            var wh = new SyncUsers(_store, _clientSettings, _serverSettings, _login);
            _storeUsersTimer.Stop();
            try
            {
                wh.Sync();
            }
            finally
            {
                _storeUsersTimer.Start();
            }
        }

        /// <summary>
        /// Starts with status Unauthorized so the loop body runs at least once. Each pass creates a
        /// client if none exists, sends GET Session/, and logs in again on a 401; the loop ends
        /// after the first pass whose response is not 401. An exception leaves status unchanged, so
        /// a failure on the first pass leads to another try. Every pass, including the last, sleeps
        /// one second. Example: the first GET returns 401, a new client is built and status stays
        /// 401; a second later the GET with the new client returns 200, and the loop exits.
        /// </summary>
        private void CheckSession(object sender, ElapsedEventArgs e)
        {
            var status = HttpStatusCode.Unauthorized;
            while (status == HttpStatusCode.Unauthorized)
            {
                try
                {
                    if (_restClient == null)
                    {
                        _restClient = HkLogin.CreateClient(_serverSettings.WebDir, _login.UserName, _login.Password, _store.Id);
                    }

                    var c = new RestRequest(Method.GET);
                    c.Resource = "Session/";
                    c.RequestFormat = DataFormat.Json;

                    var response = _restClient.Execute(c);

                    // After the new login the status stays 401 for this pass, so the next pass
                    // checks the new client against Session/.
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        _restClient = HkLogin.CreateClient(_serverSettings.WebDir, _login.UserName, _login.Password, _store.Id);

                        _el.LogInfo("Session timed out, session re-established.", _clientSettings.DetailedLoggingEnabled);
                    }

                    status = response.StatusCode;
                }
                catch (Exception ex)
                {
                    _el.LogError(ex, "SyncHandler CheckSession", _clientSettings.DetailedLoggingEnabled);
                }

                System.Threading.Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Stops the timer for the duration of the receipt check and restarts it in finally. Any
        /// exception from the check is logged here with its own label.
        /// </summary>
        private void CheckReciepts(object sender, ElapsedEventArgs e)
        {
            try
            {
                _checkRecieptsTimer.Stop();
                CheckForMissingReciepts(_store.Id);
            }
            catch (Exception ex)
            {
                _el.LogError(ex, "SyncHandler CheckReciepts", _clientSettings.DetailedLoggingEnabled);
            }
            finally
            {
                _checkRecieptsTimer.Start();
            }
        }

        /// <summary>
        /// Asks the server which invoice numbers it lacks for this store and keeps only those the
        /// local data source also knows. For each one it resends the invoice's items and then the
        /// invoice itself as a sale. There are two try levels: the inner one logs failures of the
        /// fetch and loop and closes the log section; the outer one covers the timer stop and the
        /// separators, and its finally restarts the timer.
        /// </summary>
        private void CheckForMissingInvoices(object sender, ElapsedEventArgs e)
        {
            try
            {
                _checkMissingInvoicesTimer.Stop();
                _el.LogSeperator(_clientSettings.DetailedLoggingEnabled);
                try
                {
                    //Fetching missing invoices
                    CheckSession();
                    // Runs after CheckSession, so a stale or missing login has already been
                    // renewed before the request. The store id is an int placed directly in the
                    // query string.
                    var request = new RestRequest { Method = Method.GET, Resource = "MissingInvoices/GetByStoreId/?storeid=" + _store.Id, RequestFormat = DataFormat.Json };
                    var response = _restClient.Execute<List<int>>(request);
                    if (response != null && response.Data != null)
                    {
                        //Has missing invoices
                        if (response.Data.Any())
                        {

                            var w = new SyncItemsAndDepartments(_store, _clientSettings, _serverSettings, _login);

                            var invNosToUse = new List<int>();
                            // Local invoice numbers for the store. A null or empty list leaves
                            // invNosToUse empty, so nothing is resent even though the server's
                            // count is still logged.
                            var invNoListFromBrilevio = _brilevio.GetAllInvoiceNos(_store);

                            if (invNoListFromBrilevio != null && invNoListFromBrilevio.Any())
                            {
                                // Intersect keeps the server's order and drops duplicates. For
                                // example, server [5, 7, 9, 9] and local [9, 5, 12] give [5, 9]; 7
                                // is not retried because the local side has no such invoice.
                                invNosToUse = response.Data.Intersect(invNoListFromBrilevio).ToList();
                            }

                            // The logged count is the size of the server's full list, taken before
                            // the intersection.
                            _el.LogInfo("Antal missade fakturor: " + response.Data.Count, _clientSettings.DetailedLoggingEnabled);

                            //Add missing invoices one by one
                            CheckSession();
                            // Each number gets two independent try blocks, so a failure sending
                            // items does not stop the sale from being sent, and one bad invoice
                            // does not end the loop.
                            foreach (var t in invNosToUse)
                            {
                                try
                                {
                                    // Only the item step is skipped for numbers of zero or less;
                                    // the sale lookup below still runs for them.
                                    if (t > 0)
                                    {
                                        w.SendItemsOnInvoice(_store, t);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    _el.LogError(ex, "CheckForRecieptErrors - SendItemsOnLatestReciepts", _clientSettings.DetailedLoggingEnabled);
                                }

                                try
                                {
                                    // A null result means the local side could not build the sale.
                                    // That case is diagnosed and recorded below instead of being
                                    // posted.
                                    var inv = _brilevio.GetInvoiceSale(t, _store);

                                    if (inv != null)
                                    {
                                        request =
                                            new RestRequest
                                                {
                                                    Method = Method.POST,
                                                    Resource = "Sales/Post",
                                                    RequestFormat = DataFormat.Json
                                                };

                                        // Sales/Post takes a list, so the single invoice is
                                        // wrapped in a one-element list.
                                        var invoices = new List<Sales>();
                                        invoices.Add(inv);
                                        request.AddBody(invoices);
                                        var response2 = _restClient.Execute(request);
                                        // Any non-null response with content is logged as a
                                        // result, whatever its status code.
                                        if (response2 != null && response2.Content != null)
                                        {
                                            _el.LogInfo("Resultat skicka missade fakturor: " + response2.Content, _clientSettings.DetailedLoggingEnabled);
                                        }
                                        else
                                        {
                                            _el.LogError("\"Resultat skicka missade fakturor:\" returnerade NULL (Fakturanr: " + t + ")", _clientSettings.DetailedLoggingEnabled);
                                        }
                                    }
                                    else
                                    {
                                        // Narrows down the cause of a null sale: no invoice at
                                        // all, an invoice without rows, or an invoice with rows
                                        // that still could not be turned into a sale.
                                        var debugmessage = "";

                                        var invoiceExists = _brilevio.CheckIfInvoiceExists(t);
                                        if (invoiceExists)
                                        {
                                            var invoiceRowsExists = _brilevio.CheckIfInvoiceRowsExists(t);
                                            if (invoiceRowsExists)
                                            {
                                                debugmessage = string.Format("Faktura med nummer {0} existerar och har fakturarader, men kunde inte hanteras.", t);
                                            }
                                            else
                                            {
                                                debugmessage = string.Format("Faktura med nummer {0} existerar men har inga fakturarader.", t);
                                            }
                                        }
                                        else
                                        {
                                            debugmessage = "Faktura med nummer " + t + " var null.";
                                        }
                                        // Logged with the LoggingEnabled flag rather than the
                                        // detailed flag, unlike most messages in this method.
                                        _el.LogError(debugmessage, _clientSettings.LoggingEnabled);

                                        //Store NULL missing invoices
                                        var wrongmi = new MissingInvoice
                                        {
                                            StoreId = _store.Id,
                                            InvoiceNumber = t,
                                            InvoiceDateTime = null,
                                            Comment = debugmessage
                                        };

                                        // Records the unhandled invoice on the server with its
                                        // number, the diagnostic text and no invoice date. The
                                        // response is not checked.
                                        var miRequest = new RestRequest { Method = Method.POST, Resource = "MissingInvoices/SaveMissingInvoice", RequestFormat = DataFormat.Json };
                                        miRequest.AddBody(wrongmi);
                                        _restClient.Execute(miRequest);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    _el.LogError(ex, "InvoiceNumber: " + t, _clientSettings.DetailedLoggingEnabled);
                                }
                            }
                        }
                        else
                        {
                            _el.LogInfo("Inga missade kvitton", _clientSettings.DetailedLoggingEnabled);
                        }
                    }
                    else
                    {
                        // Reached when the response or its deserialized list is null. The raw
                        // content is logged when present.
                        if (response != null && response.Content != null)
                        {
                            _el.LogError("Antal missade fakturor kunde inte hämtas. Response: " + response.Content, _clientSettings.DetailedLoggingEnabled);
                        }
                        else
                        {
                            _el.LogError("Antal missade fakturor kunde inte hämtas och response var NULL", _clientSettings.DetailedLoggingEnabled);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _el.LogError(ex, "SyncHandler CheckForMissingInvoices", _clientSettings.DetailedLoggingEnabled);
                }
                finally
                {
                    _el.LogSeperator(_clientSettings.DetailedLoggingEnabled);
                }
            }
            catch (Exception ex)
            {
                // Outer catch for failures outside the inner block, such as the timer stop or the
                // first separator. The timer is restarted in finally either way.
                _el.LogError(ex, "SyncHandler CheckForMissingInvoices", _clientSettings.DetailedLoggingEnabled);
            }
            finally
            {
                _checkMissingInvoicesTimer.Start();
            }
        }

        /// <summary>
        /// Creates and enables a two-second timer instead of running the initial sync on the
        /// caller's thread, so the caller returns at once. StartStartupSync does the work on a
        /// timer thread.
        /// </summary>
        public void StartupSync()
        {
            _startupTimer = new Timer
            {
                Interval = 2000,
                Enabled = true
            };
            _startupTimer.Elapsed += StartStartupSync;

        }

        /// <summary>
        /// Does its work only on the first tick: sets _startupStarted, upgrades the local tables,
        /// and runs each initial sync in its own try so one failure does not skip the rest. It then
        /// starts the periodic timers and finally stops the startup timer. Ticks that arrive while
        /// this runs see the flag and do nothing.
        /// </summary>
        private void StartStartupSync(object sender, EventArgs e)
        {
            if (!_startupStarted)
            {
                _startupStarted = true;

                //Create tables and columns missing
                try
                {
                    // Table updates run before table creation. A failure of either is logged and
                    // the startup continues.
                    _el.LogInfo("Updating tables and creating missing tables...", _clientSettings.DetailedLoggingEnabled);
                    _brilevio.UpdateTables();
                    _brilevio.CreateMissingTables();
                }
                catch (Exception ex)
                {
                    _el.LogError(ex, "Updating WellaVex database failed!", _clientSettings.DetailedLoggingEnabled);
                }
                //Changed culture for decimal and date
                System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("sv-SE");

                // The culture set just above applies only to the thread running this handler.
                // SalesLogging and InvoiceSalesLogging set it again on their own threads.
                _el.LogInfo("Running startupsync: Synchronizing customers, suppliers, departments, items and sales...", _clientSettings.DetailedLoggingEnabled);

                //Other syncing

                try
                {
                    // Initial sync order: customers, suppliers, items and departments through
                    // StartSyncing, chain items, resources, discount groups, temporary prices,
                    // then store users. Bookings, resource schedules, delivery notes, heartbeat
                    // and the missing-data checks get no initial run; they first run when their
                    // timers fire. Startup errors pass false as the logging flag.
                    var ii = new SyncCustomers(_store, _clientSettings, _serverSettings, _login);
                    ii.Sync();
                }
                catch (Exception ex)
                {
                    _el.LogError(ex, "Error running startupsync customers.", false);
                }

                try
                {
                    var ii = new SyncSuppliers(_store, _clientSettings, _serverSettings, _login);
                    ii.Sync();
                }
                catch (Exception ex)
                {
                    _el.LogError(ex, "Error running startupsync suppliers.", false);
                }

                try
                {
                    var w = new SyncItemsAndDepartments(_store, _clientSettings, _serverSettings, _login);
                    w.StartSyncing();
                }
                catch (Exception ex)
                {
                    _el.LogError(ex, "Error running startupsync items and departments.", false);
                }

                try
                {
                    var w = new SyncChainItems(_store, _clientSettings, _serverSettings, _login);
                    w.Sync();
                }
                catch (Exception ex)
                {
                    _el.LogError(ex, "Error running startupsync chainitems", false);
                }

                try
                {
                    var w = new SyncResource(_store, _clientSettings, _serverSettings, _login);
                    w.Sync();
                }
                catch (Exception ex)
                {
                    _el.LogError(ex, "Error running startupsync resource", false);
                }

                try
                {
                    var w = new SyncDiscountGroups(_store, _clientSettings, _serverSettings, _login);
                    w.Sync();
                }
                catch (Exception ex)
                {
                    _el.LogError(ex, "Error running startupsync discount groups", false);
                }

                try
                {
                    var w = new SyncTemporaryPrices(_store, _clientSettings, _serverSettings, _login);
                    w.Sync();
                }
                catch (Exception ex)
                {
                    _el.LogError(ex, "Error running startupsync temporary prices", false);
                }

                try
                {
                    var wh = new SyncUsers(_store, _clientSettings, _serverSettings, _login);
                    wh.Sync();
                }
                catch (Exception ex)
                {
                    _el.LogError(ex, "Error running startupsync store users", false);
                }

                _el.LogInfo("Done running startupsync.", _clientSettings.DetailedLoggingEnabled);

                // The periodic timers start only after the initial sync, each counting its full
                // interval from here. For example, the 1-minute bookings timer first fires about
                // 60000 ms after this line.
                _heartBeatTimer.Start();
                _invoiceSalesLoggingTimer.Start();
                _checkRecieptsTimer.Start();
                _checkMissingInvoicesTimer.Start();
                _updateServiceTimer.Start();
                _checkSession.Start();
                _departmentsTimer.Start();
                _customersTimer.Start();
                _suppliersTimer.Start();
                _chainItemsTimer.Start();
                _bookingsTimer.Start();
                _checkMissingItemsTimer.Start();
                _bookingCalendarResourceTimer.Start();
                _bookingCalendarResourceScheduleTimer.Start();
                _deliveryNotesTimer.Start();
                _discountGroupsTimer.Start();
                _temporaryPricesTimer.Start();
                _storeUsersTimer.Start();

                // Stopping the startup timer ends the two-second ticks; Enabled = false sets the
                // same state again.
                _startupTimer.Stop();
                _startupTimer.Enabled = false;
            }
        }

        /// <summary>
        /// Starts the updater Windows service named below when it is neither running nor about to
        /// start, and otherwise only logs. Progress goes to a separate update log under the common
        /// application data folder. Failures, such as the service not being installed or missing
        /// rights, go to the main log. It does not stop its timer.
        /// </summary>
        public void UpdateService(object sender, EventArgs e)
        {
            var updatelog = new ErrorLogger(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\PrireRia\\UpdateLog.txt",
                                            _restClient, _store.Id, _serverSettings.LicenseKey);
            // ServiceController reads the status lazily, so a missing service surfaces as an
            // exception inside the try below.
            var serviceController = new System.ServiceProcess.ServiceController("WellaVexHKServiceUpdater");
            try
            {
                if (serviceController.Status == System.ServiceProcess.ServiceControllerStatus.Running || serviceController.Status == System.ServiceProcess.ServiceControllerStatus.StartPending)
                {
                    updatelog.LogInfo("Uppdateringsservice körs redan.", _clientSettings.DetailedLoggingEnabled);
                }
                else
                {
                    updatelog.LogInfo("Startar uppdateringsservice...", _clientSettings.DetailedLoggingEnabled);
                    serviceController.Start();
                    updatelog.LogInfo("Uppdateringsservice startad...", _clientSettings.DetailedLoggingEnabled);
                }
            }
            catch (Exception ex)
            {
                _el.LogError(ex, "SyncHandler | UpdateService", _clientSettings.DetailedLoggingEnabled);
            }
        }

        /// <summary>
        /// Sends new receipt data. It asks the SendSalesInfo worker for the latest receipt number,
        /// sends the items on the receipts after it, then sends the sales. -1 marks a failed
        /// lookup; in that case the store is written to the log as XML and the method returns
        /// early, skipping the closing log separator. This method does not touch any timer.
        /// </summary>
        public void SalesLogging(object sender, ElapsedEventArgs e)
        {
            _el.LogInfo("Syncronizing sales...", _clientSettings.DetailedLoggingEnabled);

            var recieptnumber = -1;

            //Changed culture for decimal and date
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("sv-SE");

            // Decimal and date values formatted after the culture change above follow Swedish
            // conventions on this thread, such as a comma as the decimal separator.
            var w = new SendSalesInfo(_store, _clientSettings, _serverSettings, _login);
            var sid = new SyncItemsAndDepartments(_store, _clientSettings, _serverSettings, _login);

            _el.LogSeperator(_clientSettings.DetailedLoggingEnabled);
            try
            {
                try
                {
                    recieptnumber = w.GetLatestReciept(_store.Id);
                }
                catch (Exception ex)
                {
                    _el.LogError(ex, "Saleslogging method, GetLatestReciept()", _clientSettings.DetailedLoggingEnabled);
                    try
                    {
                        // The XML dump of the store gives context for the failed lookup. A
                        // serialization failure is logged separately and does not end the run.
                        _el.LogInfo(SerializeToXml(_store), _clientSettings.DetailedLoggingEnabled);
                    }
                    catch (Exception ex2)
                    {
                        _el.LogError(ex2, "Saleslogging method, Serialize to xml", _clientSettings.DetailedLoggingEnabled);
                    }
                }

                _el.LogInfo(string.Format("Senaste Kvittonr: {0}", recieptnumber), _clientSettings.DetailedLoggingEnabled);

                try
                {
                    // Zero counts as a valid receipt number; only a negative result, such as the
                    // -1 sentinel, ends the run.
                    if (recieptnumber >= 0)
                    {
                        _el.LogInfo("Synkning av kvittoartiklar startad...", _clientSettings.DetailedLoggingEnabled);
                        sid.SendItemsOnLatestReciepts(_store, recieptnumber);
                        _el.LogInfo("Kvittoartiklar synkade...", _clientSettings.DetailedLoggingEnabled);
                    }
                    else
                    {
                        _el.LogInfo("Getting latest reciept from HK failed.", _clientSettings.DetailedLoggingEnabled);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    _el.LogError(ex, "Saleslogging method, SendItemsOnLatestReciepts | Recieptnumber: " + recieptnumber, _clientSettings.DetailedLoggingEnabled);
                }

                //Send Sales
                try
                {
                    // Reached even when the item step threw, since that failure is only logged.
                    w.SendSales(recieptnumber);
                }
                catch (Exception ex)
                {
                    _el.LogError(ex, "Saleslogging method, SendSales | Recieptnumber: " + recieptnumber, _clientSettings.DetailedLoggingEnabled);
                }
            }
            catch (Exception ex)
            {
                // Outer catch for anything the inner blocks miss, such as the logging calls. It
                // logs the exception's text rather than the exception object.
                _el.LogError("Saleslogging:" + Environment.NewLine + ex, _clientSettings.DetailedLoggingEnabled);
            }
            _el.LogSeperator(_clientSettings.DetailedLoggingEnabled);
        }

        /// <summary>
        /// Invoice counterpart of SalesLogging, with the timer stopped during the run and restarted
        /// in finally. A failed lookup leaves invoicenumber at -1: the item step is skipped, but
        /// SendInvoiceSales is still called with -1 and the synced message is still logged.
        /// </summary>
        public void InvoiceSalesLogging(object sender, ElapsedEventArgs e)
        {
            var invoicenumber = -1;

            //Changed culture for decimal and date
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("sv-SE");

            var w = new SendInvoiceSalesInfo(_store, _clientSettings, _serverSettings, _login);
            var sid = new SyncItemsAndDepartments(_store, _clientSettings, _serverSettings, _login);

            _el.LogSeperator(_clientSettings.DetailedLoggingEnabled);
            try
            {
                _el.LogInfo("Syncronizing invoices...", _clientSettings.DetailedLoggingEnabled);

                // The timer is stopped after the first separator and log line. If those throw, the
                // catch logs the error and finally still calls Start.
                _invoiceSalesLoggingTimer.Stop();
                try
                {
                    invoicenumber = w.GetLatestInvoice(_store.Id);
                }
                catch (Exception ex)
                {
                    _el.LogError(ex, "InvoiceLogging method, GetLatestInvoice()", _clientSettings.DetailedLoggingEnabled);
                    try
                    {
                        _el.LogInfo(SerializeToXml(_store), _clientSettings.DetailedLoggingEnabled);
                    }
                    catch (Exception ex2)
                    {
                        _el.LogError(ex2, "InvoiceLogging method, Serialize to xml", _clientSettings.DetailedLoggingEnabled);
                    }
                }

                _el.LogInfo(string.Format("Senaste fakturanummer: {0}", invoicenumber), _clientSettings.DetailedLoggingEnabled);

                try
                {
                    if (invoicenumber >= 0)
                    {
                        _el.LogInfo("Synkning av fakturaartiklar startad...", _clientSettings.DetailedLoggingEnabled);
                        sid.SendItemsOnLatestInvoices(_store, invoicenumber);
                    }
                }
                catch (Exception ex)
                {
                    _el.LogError(ex, "InvoiceLogging method, SendItemsOnLatestInvoices", _clientSettings.DetailedLoggingEnabled);
                }
                _el.LogInfo("Fakturaartiklar synkade...", _clientSettings.DetailedLoggingEnabled);

                try
                {
                    w.SendInvoiceSales(invoicenumber);
                }
                catch (Exception ex)
                {
                    _el.LogError(ex, "InvoiceLogging method, SendSales", _clientSettings.DetailedLoggingEnabled);
                }
            }
            catch (Exception ex)
            {
                _el.LogError("InvoiceLogging:" + Environment.NewLine + ex, _clientSettings.DetailedLoggingEnabled);
            }
            finally
            {
                _invoiceSalesLoggingTimer.Start();
            }
            _el.LogSeperator(_clientSettings.DetailedLoggingEnabled);
        }

        /// <summary>
        /// Runs the missing-item sync with the timer stopped. Errors are logged here instead of
        /// being left to the timer.
        /// </summary>
        private void CheckForMissingItems(object sender, ElapsedEventArgs e)
        {
            try
            {
                _checkMissingItemsTimer.Stop();

                var ss = new SyncItemsAndDepartments(_store, _clientSettings, _serverSettings, _login);
                ss.SyncMissingItems();
            }
            catch (Exception ex)
            {
                _el.LogError(ex, "SyncHandler CheckForMissingItems", _clientSettings.DetailedLoggingEnabled);
            }
            finally
            {
                _checkMissingItemsTimer.Start();
            }
        }

        /// <summary>
        /// Serializes with XmlSerializer for the static type T, so a Store is written with its
        /// public members. The StringWriter is closed in finally whether serialization succeeds or
        /// throws. Serializer errors propagate to the caller, which logs them.
        /// </summary>
        public static string SerializeToXml<T>(T obj)
        {
            StringWriter stringWriter = null;
            try
            {
                var serializer = new XmlSerializer(typeof(T));
                stringWriter = new StringWriter();
                serializer.Serialize(stringWriter, obj);
                return stringWriter.ToString();
            }
            finally
            {
                if (stringWriter != null)
                    stringWriter.Close();
            }
        }

        /// <summary>
        /// Takes the highest local receipt number and asks the server which receipt numbers up to
        /// it are missing for the store. It resends each one: items first, then the receipt as a
        /// sale. A receipt the local side cannot build is reported back through SaveMissingReciept.
        /// Each step has its own catch so one receipt cannot end the loop; the outer catch covers
        /// the session check and the first request.
        /// </summary>
        private void CheckForMissingReciepts(int storeid)
        {
            _el.LogSeperator(_clientSettings.DetailedLoggingEnabled);
            try
            {
                //Fetching missing reciepts  
                CheckSession();
                var maxReciept = _brilevio.GetLatestRecieptNumber();

                // Store id and maximum receipt number are ints placed directly in the query
                // string.
                var request = new RestRequest { Method = Method.GET, Resource = "MissingReciepts/?storeid=" + storeid + "&maxReciept=" + maxReciept, RequestFormat = DataFormat.Json };
                var response = _restClient.Execute<List<int>>(request);
                // Only a 200 counts as success. If Data is null on a 200, Count throws and the
                // outer catch logs it.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    _el.LogInfo("Antal missade kvitto: " + response.Data.Count, _clientSettings.DetailedLoggingEnabled);

                    //Add missing reciepts one by one
                    var w = new SyncItemsAndDepartments(_store, _clientSettings, _serverSettings, _login);
                    foreach (var t in response.Data)
                    {
                        try
                        {
                            w.SendItemsOnReciept(_store, t);
                        }
                        catch (Exception ex)
                        {
                            _el.LogError(ex, "CheckForRecieptErrors - SendItemsOnLatestReciepts", _clientSettings.DetailedLoggingEnabled);
                        }

                        try
                        {
                            var rec = _brilevio.GetReciept(t, _store);

                            if (rec != null)
                            {
                                // The session is checked again for each receipt before posting, so
                                // each post uses the current client.
                                CheckSession();
                                request = new RestRequest
                                {
                                    Method = Method.POST,
                                    Resource = "Sales/Post",
                                    RequestFormat = DataFormat.Json
                                };

                                var recs = new List<Sales>();
                                recs.Add(rec);
                                request.AddBody(recs);
                                var response2 = _restClient.Execute(request);
                                // Status handling: 200 logs the content as info with the detailed
                                // flag; 400, 500 and any other status log it as an error with the
                                // LoggingEnabled flag.
                                if (response2 == null)
                                {
                                    _el.LogError("Response missing reciept is null!", _clientSettings.LoggingEnabled);
                                }
                                else if (response2.StatusCode == HttpStatusCode.OK)
                                {
                                    _el.LogInfo("Response missing reciept: " + response2.Content, _clientSettings.DetailedLoggingEnabled);
                                }
                                else if (response2.StatusCode == HttpStatusCode.BadRequest)
                                {
                                    _el.LogError("Response missing reciept (BadRequest): " + response2.Content, _clientSettings.LoggingEnabled);
                                }
                                else if (response2.StatusCode == HttpStatusCode.InternalServerError)
                                {
                                    _el.LogError("Response missing reciept (InternalServerError): " + response2.Content, _clientSettings.LoggingEnabled);
                                }
                                else
                                {
                                    _el.LogError("Response missing reciept not OK: " + response2.Content, _clientSettings.LoggingEnabled);
                                }
                            }
                            else
                            {
                                // Parameters go in the query string and no body is added. The
                                // response is ignored.
                                var request2 = new RestRequest { Method = Method.POST, Resource = "MissingReciepts/SaveMissingReciept?storeid=" + storeid + "&recieptNo=" + t, RequestFormat = DataFormat.Json };
                                _restClient.Execute(request2);
                            }
                        }
                        catch (Exception ex)
                        {
                            _el.LogError(ex, "CheckForRecieptErrors", _clientSettings.DetailedLoggingEnabled);
                        }
                    }
                }
                else
                {
                    if (response.Content != null)
                    {
                        _el.LogError("Antal missade kvitto kunde inte hämtas. Response: " + response.Content, _clientSettings.DetailedLoggingEnabled);
                    }
                    else
                    {
                        _el.LogError("Antal missade kvitto kunde inte hämtas och response var NULL", _clientSettings.DetailedLoggingEnabled);
                    }
                }
            }
            catch (Exception ex)
            {
                _el.LogError(ex, "SyncHandler CheckForRecieptErrors", _clientSettings.DetailedLoggingEnabled);
            }
            finally
            {
                _el.LogSeperator(_clientSettings.DetailedLoggingEnabled);
            }
        }

        /// <summary>
        /// Renews the login by building a new client through HkLogin.CreateClient when the client
        /// has no cookie container, has no cookies for WebDir, or has any expired cookie for it.
        /// Unlike the timer handler of the same name, it makes no request to the server. With two
        /// expired cookies, a new client is built twice in the loop and the last one is kept.
        /// </summary>
        public void CheckSession()
        {
            if (_restClient != null && _restClient.CookieContainer != null)
            {
                // GetCookies returns the cookies the container would send to WebDir. WebDir must
                // be an absolute URI, or the Uri constructor throws.
                var cookies = _restClient.CookieContainer.GetCookies(new Uri(_serverSettings.WebDir));
                if (cookies.Count > 0)
                {
                    foreach (Cookie cookie in cookies)
                    {
                        if (cookie.Expired)
                        {
                            _el.LogInfo("Cookie " + cookie.Name + " gammal, skapar ny!", _clientSettings.LoggingEnabled);
                            _restClient = HkLogin.CreateClient(_serverSettings.WebDir, _login.UserName, _login.Password, _store.Id);
                        }
                    }
                }
                else
                {
                    _el.LogInfo("Cookie har försvunnit, skapar ny!", _clientSettings.LoggingEnabled);
                    _restClient = HkLogin.CreateClient(_serverSettings.WebDir, _login.UserName, _login.Password, _store.Id);
                }
            }
            else
            {
                _restClient = HkLogin.CreateClient(_serverSettings.WebDir, _login.UserName, _login.Password, _store.Id);
            }
        }

        private int HoursToMilliseconds(int hours)
        {
            return hours * 60 * 60 * 1000;
        }

        /// <summary>
        /// Multiplies without a range check: 15 gives 900000 and 120 gives 7200000. Results stay
        /// within int for up to 35791 minutes.
        /// </summary>
        private int MinutesToMilliseconds(int minutes)
        {
            return minutes * 60 * 1000;
        }
    }
}
