/*
 * Runs as a Windows service. On start it loads the server and client settings, finds the PCKassa
 * folder, sets service recovery and a scheduled task, and authenticates the store with the web
 * API. It then hands the settings, REST client, store and database access to SyncHandler and calls
 * StartupSync. OnStart is the single path through all of this. Failures along it are logged, and
 * the method throws at the end whenever no store with a non-zero id was obtained, so the service
 * controller sees the start as failed. Authenticate relies on the client and settings fields that
 * OnStart fills first. PublicStart and PublicStop run the same start and stop logic outside the
 * service host.
 */
namespace HKService
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration.Install;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.ServiceProcess;
    using global::HKService.Classes;
    using global::HKService.Models;
    using ClientSettings = BRILEVIO.Models.ClientSettings;
    using BRILEVIO.Models;
    using Microsoft.Win32.TaskScheduler;
    using ZendeTra;
    using RestSharp;
    using RestSharp.Contrib;

    /// <summary>
    /// Service for handling sync between PCKassa and the web API
    /// </summary>
    public class HKService : ServiceBase
    {
        /// <summary>
        /// The version number.
        /// </summary>
        private const string VersionNumber = "1.0.2.6";

        /// <summary>
        /// The scheduled task interval in minutes.
        /// </summary>
        private const int ScheduledTaskMinuteInterval = 120;

        /// <summary>
        /// The _el.
        /// </summary>
        private ErrorLogger _el;

        /// <summary>
        /// The _brilevio.
        /// </summary>
        private IZendeTra _brilevio;

        /// <summary>
        /// The _store.
        /// </summary>
        private Store _store;

        /// <summary>
        /// The _cs.
        /// </summary>
        private ClientSettings _cs;

        /// <summary>
        /// The _rest client.
        /// </summary>
        private RestClient _restClient;

        /// <summary>
        /// The _rest request.
        /// </summary>
        private RestRequest _restRequest;

        /// <summary>
        /// The components.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// The _license key.
        /// </summary>
        private string _licenseKey = "N/A";

        /// <summary>
        /// Initializes a new instance of the <see cref="HKService"/> class.
        /// </summary>
        public HKService()
        {
            this.InitializeComponent();

            // Lowers the whole process to below-normal priority, so the service's work gives way
            // to processes running at normal priority.
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.BelowNormal;
        }

        /// <summary>
        /// Public start, used for debug.
        /// </summary>
        /// <param name="args">
        /// The args.
        /// </param>
        public void PublicStart(string[] args)
            {
                // Runs the same start logic directly, including its final throw when no store is
                // authenticated.
                OnStart(args);
            }

        /// <summary>
        /// Public stop, used for debug.
        /// </summary>
        public void PublicStop()
        {
            OnStop();
        }

        /// <summary>
        /// On started.
        /// </summary>
        /// <param name="args">
        /// The args.
        /// </param>
        protected override void OnStart(string[] args)
        {
            try
            {
                // The logger is created first, so every later step and the final exception handler
                // can write to PCKassaHKLog.txt. It is built without a REST client, unlike the
                // sync classes' loggers.
                _el = new ErrorLogger(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\PCKassaHKService\\PCKassaHKLog.txt");
                _el.LogInfo("Starting service v. " + VersionNumber + "...", true);

                //Get server settings
                ServerSettings ss = SettingsHandler.LoadServerSettings();

                //Get client settings
                HkLoginSettings login = new HkLoginSettings();
                // A null result takes the else branch below, which only logs. The store then stays
                // null and the check after the try throws.
                _cs = SettingsHandler.LoadSettings(ss, login);


                if (_cs != null)
                {
                    _licenseKey = ss.LicenseKey;
                    _brilevio = new ZendeTra(
                        this._cs.Server,
                        this._cs.Catalog,
                        this._cs.Password);


                    //Setup running parameters - First start.
                    bool setupSuccessfull = false;

                    //Check if previous setup succeeded
                    if (!String.IsNullOrEmpty(this._cs.PcKassaDir) && _brilevio.CheckPCKassaApi(this._cs.PcKassaDir))
                    {
                        // A saved PcKassaDir that the ZendeTra check still accepts skips the file
                        // search entirely.
                        setupSuccessfull = true;
                    }

                    //if first time run
                    if (!setupSuccessfull)
                    {
                        List<String> filePaths = new List<String>();

                        try
                        {
                            // Each search root has its own try, so a failure under Program Files
                            // does not stop the x86 search.
                            filePaths.AddRange(FindFiles(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "chaplin.ini"));
                        }
                        catch (Exception)
                        { }

                        try
                        {
                            filePaths.AddRange(FindFiles(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "chaplin.ini"));
                        }
                        catch (Exception)
                        { }

                        foreach (String filePath in filePaths)
                        {
                            // The folder is the file path minus "\chaplin.ini", so C:\Program
                            // Files\X\chaplin.ini gives C:\Program Files\X. The first folder the
                            // API check accepts wins and is saved at once, so later starts skip
                            // the search.
                            String pcKassaDir = filePath.Replace(@"\chaplin.ini", "");
                            if (_brilevio.CheckPCKassaApi(pcKassaDir))
                            {
                                this._cs.PcKassaDir = pcKassaDir;
                                setupSuccessfull = true;
                                SettingsHandler.SaveSettings(this._cs, "", ss, login);
                                break;
                            }
                        }

                    }

                    //Run the server...
                    {
                        //Check that restart parameters are set
                        if (setupSuccessfull)
                        {
                            //Set restart parameters
                            try
                            {
                                // The name passed must match the ServiceName set in
                                // InitializeComponent for sc to find this service.
                                SetRecoveryOptions("PrireRia");
                            }
                            catch (Exception ex)
                            {
                                _el.LogError(ex, "Service recovery options could not be set!", true);
                            }

                            //Setup handling of the PCKassaHKService
                            try
                            {
                                // CreateTaskService catches its own errors, so this outer handler
                                // sees only what escapes that method.
                                CreateTaskService();
                            }
                            catch (Exception ex)
                            {
                                _el.LogError(ex, "Creating TaskService failed!", _cs.DetailedLoggingEnabled);
                            }

                            // A false result is logged as demo mode and ends the start without
                            // authenticating.
                            if (this._brilevio.IsDLR())
                            {
                                // This login passes the license key where the sync classes pass a
                                // store id, because no store id exists yet at this point.
                                this._restClient = HkLogin.CreateClient(ss.WebDir, login.UserName, login.Password, ss.LicenseKey);

                                if (this._restClient != null)
                                {
                                    // Authenticate Api-request.
                                    this._store = this.Authenticate(ss.LicenseKey);

                                    // Authentication counts only when a store comes back with a
                                    // non-zero id. The two else branches only log which case
                                    // failed, and the throw after the try stops the service.
                                    if (_store != null &&  _store.Id != 0)
                                    {
                                        _el.LogInfo("Authenticated store: " + _store.Name, true);

                                        // SyncHandler gets the same log path, settings, REST
                                        // client, store and ZendeTra instance gathered above;
                                        // StartupSync is called once from here.
                                        SyncHandler sh = new SyncHandler(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\PCKassaHKService\\PCKassaHKLog.txt", this._cs, this._restClient, this._store, this._brilevio, ss, login);
                                        sh.StartupSync();

                                        _el.LogInfo("Subservices started. Application running...", true);
                                    }
                                    else if (this._store == null)
                                    {
                                        _el.LogError(string.Format("Could not Authenticate store (Store is NULL). Shutting down service. LicenseKey: '{0}'", _licenseKey), true);
                                    }
                                    else if (this._store.Id == 0)
                                    {
                                        _el.LogError(string.Format("Could not Authenticate store (StoreId is 0). Shutting down service. LicenseKey: '{0}'", _licenseKey), true);
                                    }
                                }
                                else
                                {
                                    _el.LogError(string.Format("Api authentication failed (RestClient is NULL). Shutting down service. LicenseKey: '{0}'", _licenseKey), true);
                                }
                            }
                            else
                            {
                                _el.LogError(string.Format("DLR is false (demo-mode). Shutting down service. LicenseKey: '{0}'", _licenseKey), true);
                            }
                        }
                        else
                        {
                            _el.LogError(string.Format("PcKassaDir could not be generated. Shutting down service. LicenseKey: '{0}'", _licenseKey), true);
                        }
                    }
                }
                else
                {
                    this._el.LogError("No authentication parameters provided in ClientSettings.xml. Shutting down service.", true);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown unchanged, so the service controller
                // reports the start as failed.
                _el.LogError(ex, "PCKassaHkService OnStart", true);
                throw;
            }

            // Every branch above that only logged leaves the store null or with id 0, and this
            // throw turns those cases into a failed start.
            if (this._store == null || _store.Id == 0)
            {
                throw new Exception("Service did not start, store could not be authenticated!");
            }
        }

        /// <summary>
        /// On Stop the service call the dispose function.
        /// </summary>
        protected override void OnStop()
        {
            // Logged with the flag set to true, so the stop is recorded regardless of the logging
            // settings.
            _el.LogError("Service is being shut down (OnStop).", true);

            base.OnStop();
        }

        /// <summary>
        /// Authenticating a store.
        /// </summary>
        /// <param name="licenseKey">
        /// The license key.
        /// </param>
        /// <returns>
        /// The <see cref="Store"/>.
        /// </returns>
        private Store Authenticate(string licenseKey)
        {
            TimeZoneInfo localZone = TimeZoneInfo.Local;

            // The offset is taken for the current moment, so any daylight saving in effect is
            // included. A UTC+1 zone with DST gives 60 minutes in winter and 120 in summer.
            double offsetMinutes = localZone.GetUtcOffset(DateTime.Now.ToLocalTime()).TotalMinutes;
            string tzId = TimeZoneInfo.Local.Id;
            bool tzSupportsDST = TimeZoneInfo.Local.SupportsDaylightSavingTime;

            //Get current IP-Address
            String externalIP = String.Empty;
            try
            {
                String ipAddressCheck;
                using (WebClient wc = new WebClient())
                {
                    ipAddressCheck = wc.DownloadString(@"http://checkip.dyndns.org") + Environment.NewLine;
                }

                if (!String.IsNullOrWhiteSpace(ipAddressCheck))
                {
                    // The reply page is cut down to the bare address by removing its fixed HTML
                    // wrapper text; a reply in any other layout keeps that text.
                    String resultStr = ipAddressCheck.Replace(@"<html><head><title>Current IP Check</title></head>" + "<body>Current IP Address:", "").Replace("</body></html>", "");

                    if (resultStr.Length >= 1)
                    {
                        // Trim removes the appended newline and any spaces around the address.
                        externalIP = resultStr.Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed lookup leaves externalIP empty, and authentication still goes ahead
                // with an empty externalIPAddress parameter.
                _el.LogError(ex, "Get external IP-Address", _cs.DetailedLoggingEnabled);
            }


            //Request new store authentication record from web API.
            this._restRequest = new RestRequest
            {
                Method = Method.GET,
                Resource = string.Format("StoreAuthentication/?licensekey={0}&version={1}&timeZoneOffset={2}&timeZoneId={3}&timeZoneDSTEnabled={4}&externalIPAddress={5}",
                HttpUtility.UrlEncode(licenseKey),
                VersionNumber,
                offsetMinutes,
                HttpUtility.UrlEncode(tzId),
                tzSupportsDST,
                externalIP),
                RequestFormat = DataFormat.Json
            };

            // The license key and time-zone id are URL-encoded, while the version, offset, DST
            // flag and IP are inserted as they are.
            IRestResponse<Store> response = this._restClient.Execute<Store>(this._restRequest);

            // Only the deserialized body is returned and the status code is not checked; the
            // caller treats a null store or id 0 as failure.
            return response.Data;
        }

        /// <summary>
        /// The set recovery options.
        /// </summary>
        /// <param name="serviceName">
        /// The service name.
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// </exception>
        private static void SetRecoveryOptions(string serviceName)
        {
            int exitCode;
            using (Process process = new Process())
            {
                ProcessStartInfo startInfo = process.StartInfo;
                // Runs the Windows sc tool. Its failure action restarts the service after 600000
                // ms (10 minutes), and reset= 0 is given as the reset period in seconds.
                startInfo.FileName = "sc";
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;

                // tell Windows that the service should restart if it fails
                startInfo.Arguments = string.Format("failure \"{0}\" reset= 0 actions= restart/600000", serviceName);

                process.Start();
                // Blocks until sc exits; a non-zero exit code becomes an
                // InvalidOperationException, which OnStart logs without stopping the start.
                process.WaitForExit();

                exitCode = process.ExitCode;
            }

            if (exitCode != 0)
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Searches a folder and its subfolders for files, skipping folders that cannot be read.
        /// </summary>
        private static List<string> FindFiles(string root, string pattern)
        {
            // Depth-first recursive search. An exception in one folder ends the search of that
            // folder and its remaining subfolders but keeps whatever was already added, so the
            // caller gets a partial list rather than an error.
            List<string> found = new List<string>();
            try
            {
                found.AddRange(Directory.GetFiles(root, pattern));
                foreach (string dir in Directory.GetDirectories(root))
                {
                    found.AddRange(FindFiles(dir, pattern));
                }
            }
            catch (Exception)
            {
            }

            return found;
        }

        /// <summary>
        /// Legg til eller oppdater Service
        /// </summary>
        private void CreateTaskService()
        {
            try
            {

                using (TaskService ts = new TaskService())
                {
                    // Task Scheduler 1.2 or later enables the extra settings below; older versions
                    // get only the basic ones.
                    Version ver = ts.HighestSupportedVersion;
                    bool ver1_2 = ver >= new Version(1, 2);

                    // Create a new task definition and assign properties
                    TaskDefinition td = ts.NewTask();
                    td.RegistrationInfo.Author = "Example Software";
                    td.RegistrationInfo.Description = "Schema to start the 'WellaVexHKServiceUpdater' windows service";
                    td.Settings.DisallowStartIfOnBatteries = false;
                    td.Settings.Enabled = true;
                    // Each run is stopped if it goes past 30 minutes.
                    td.Settings.ExecutionTimeLimit = TimeSpan.FromMinutes(30);
                    td.Settings.Hidden = false;
                    td.Settings.IdleSettings.RestartOnIdle = false;
                    td.Settings.IdleSettings.StopOnIdleEnd = false;
                    td.Settings.Priority = ProcessPriorityClass.Normal;
                    td.Settings.RunOnlyIfIdle = false;
                    td.Settings.RunOnlyIfNetworkAvailable = false;
                    td.Settings.StopIfGoingOnBatteries = false;
                    if (ver1_2)
                    {
                        td.Principal.RunLevel = TaskRunLevel.Highest;
                        td.RegistrationInfo.Source = "WellaVexHKServiceUpdater";
                        td.RegistrationInfo.Version = new Version(0, 9);
                        td.Settings.AllowDemandStart = true;
                        td.Settings.AllowHardTerminate = true;
                        td.Settings.Compatibility = TaskCompatibility.V2;
                        // A still-running instance is stopped before a new one starts.
                        td.Settings.MultipleInstances = TaskInstancesPolicy.StopExisting;
                        td.Settings.StartWhenAvailable = true;
                        td.Settings.WakeToRun = false;
                        // A failed run is retried up to 5 times, 100 seconds apart.
                        td.Settings.RestartCount = 5;
                        td.Settings.RestartInterval = TimeSpan.FromSeconds(100);
                    }


                    // The first run is two hours after registration, then every 120 minutes over a
                    // 1440-minute window each day. Registered at 08:00, it fires at 10:00, 12:00
                    // and so on.
                    DailyTrigger trigger = (DailyTrigger)td.Triggers.Add(new DailyTrigger());
                    trigger.StartBoundary = DateTime.Now + TimeSpan.FromMinutes(120);
                    trigger.Repetition.Duration = TimeSpan.FromMinutes(1440);
                    trigger.Repetition.Interval = TimeSpan.FromMinutes(120);


                    // The two actions run in order, stopping and then starting the
                    // WellaVexHKServiceUpdater service, so each firing restarts that service
                    // rather than this one.
                    td.Actions.Add(new ExecAction("cmd.exe", "/min /c NET STOP WellaVexHKServiceUpdater"));
                    td.Actions.Add(new ExecAction("cmd.exe", "/min /c NET START WellaVexHKServiceUpdater"));

                    //Register new task definition
                    ts.RootFolder.RegisterTaskDefinition(@"PCKassaHKSchema", td, TaskCreation.CreateOrUpdate, "SYSTEM", null, TaskLogonType.ServiceAccount);

                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed here, so OnStart's handler around this call
                // receives none of them.
                this._el.LogError(e, "CreateTaskService", this._cs.DetailedLoggingEnabled);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        /// True if managed resources should be disposed.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets up the service properties.
        /// </summary>
        private void InitializeComponent()
        {
            this.CanShutdown = true;
            this.ServiceName = "PrireRia";
        }
    }
}
