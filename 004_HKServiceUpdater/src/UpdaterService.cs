using System;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using HKServiceUpdater.Classes;

namespace HKServiceUpdater
{
    /// <summary>
    /// Updates WellaVexMonitoringService from the update server once per start, then stops itself.
    /// </summary>
    internal class UpdaterService : ServiceBase
    {
        public UpdaterService()
        {
            ServiceName = "WellaVexHKServiceUpdater";
        }

        protected override void OnStart(string[] args)
        {
            new Thread(() =>
            {
                var update = Update();
                if (update != null) Step("StopUpdaterService", update.StopUpdaterService);
            }).Start();
        }

        /// <summary>
        /// Asks the update server for a package newer than the last one downloaded; when there is
        /// one, replaces the monitoring service's files with it. Each step that fails is logged and
        /// the next one runs.
        /// </summary>
        public UpdateServiceMonitoring Update()
        {
            try
            {
                var settings = SettingsHandler.LoadSettings();
                var update = new UpdateServiceMonitoring(settings.UpdateServerUrl);
                ErrorLogger.LogInfo("Checking for a new version of WellaVexMonitoringService...");
                if (update.CheckMonitoringVersion(File.GetLastWriteTime("UpdateMonitoring.zip")))
                {
                    Step("StopMonitoringService", update.StopMonitoringService);
                    Step("WaitForMonitoringServiceToStop", update.WaitForMonitoringServiceToStop);
                    Step("GetMonitoringVersion", update.GetMonitoringVersion);
                    Step("ExtractMonitoring", update.ExtractMonitoring);
                    Step("CopyMonitoring", update.CopyMonitoring);
                    Step("StartMonitoringService", update.StartMonitoringService);
                    Step("IsMonitoringServiceStarted", () => ErrorLogger.LogInfo("WellaVexMonitoringService started: " + update.IsMonitoringServiceStarted()));
                }
                return update;
            }
            catch (Exception ex)
            {
                ErrorLogger.LogError("Update", ex);
                return null;
            }
        }

        private static void Step(string name, Action step)
        {
            try
            {
                step();
                ErrorLogger.LogInfo(name + " done");
            }
            catch (Exception ex)
            {
                ErrorLogger.LogError("Update | " + name, ex);
            }
        }
    }
}
