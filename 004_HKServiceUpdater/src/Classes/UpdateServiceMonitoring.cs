/*
 * Carries out the steps of updating WellaVexMonitoringService on this machine: it asks an update
 * server over REST whether a newer version exists, stops the service and polls WMI until its
 * process is gone, downloads and unpacks the new package, copies the files into the folder the
 * service is installed in, and starts the service again. The methods do not call each other, so
 * the caller has to sequence them. They pass data on through fixed relative paths rather than
 * return values: GetMonitoringVersion writes UpdateMonitoring.zip, ExtractMonitoring unpacks it
 * into ExtractedFiles, and CopyMonitoring reads from there. StopUpdaterService stops the updater's
 * own service.
 */
using System;
using System.IO;
using System.Management;
using System.Net;
using System.ServiceProcess;
using System.Threading;
using Ionic.Zip;
using RestSharp;

namespace HKServiceUpdater.Classes
{
    class UpdateServiceMonitoring
    {
        /// <summary>
        /// _client and _request are rebuilt by each HTTP method, so they hold only the last call's
        /// objects and carry no state from one call to the next.
        /// </summary>
        private RestClient _client;
        private RestRequest _request;
        private FileStream _fileStream;
        /// <summary>
        /// Stays empty when the parameterless constructor is used, so every RestClient is then
        /// built with an empty base URL.
        /// </summary>
        private readonly string _url = "";

        public UpdateServiceMonitoring()
        {
            
        }

        public UpdateServiceMonitoring(string url)
        {
            _url = url;
        }

        /// <summary>
        /// Only a 200 reply yields true. A 404 is logged as info, and any other status is logged as
        /// an error; all of these return false.
        /// </summary>
        public bool CheckMonitoringVersion(DateTime updateTime)
        {
            var isNewMonitoringAvailable = false;

            _client = new RestClient(_url);

            _request = new RestRequest(Method.GET);
            // updateTime is inserted using DateTime's default, culture-dependent string form.
            _request.Resource = string.Format("CheckVersion/GetMonitoring/?updateTime={0}", updateTime);

            var response = _client.Execute(_request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                ErrorLogger.LogInfo("Date of latest version on server: " + response.Content);
                isNewMonitoringAvailable = true;
            }
            else if (response.StatusCode == HttpStatusCode.NotFound)
            {
                ErrorLogger.LogInfo("Date of latest version on server: " + response.Content);
            }
            else if (response.StatusCode == HttpStatusCode.InternalServerError)
            {
                ErrorLogger.LogError("UpdateApplication | CheckVersion | InternalServerError: ", new Exception(response.Content));
            }
            else
            {
                ErrorLogger.LogError("UpdateApplication | CheckVersion: ", new Exception(response.StatusCode + " | " + response.Content));
            }

            return isNewMonitoringAvailable;
        }

        public void StopMonitoringService()
        {
            // Only a running or start-pending service is stopped, and in any other state the
            // method returns at once. WaitForStatus throws a timeout exception if the service has
            // not stopped within five minutes.
            var service = new ServiceController("WellaVexMonitoringService");
            if (service.Status == ServiceControllerStatus.Running || service.Status == ServiceControllerStatus.StartPending)
            {
                var timeout = TimeSpan.FromMinutes(5);
                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
            }
        }

        public void WaitForMonitoringServiceToStop()
        {
            // The flag is set to true at the start of each round, and any matching process resets
            // it to false. The loop therefore ends only once a query finds no process, and it has
            // no upper bound on rounds.
            var monitoringServiceIsRunning = false;

            while (!monitoringServiceIsRunning)
            {
                monitoringServiceIsRunning = true;
                Thread.Sleep(1000);

                // Check if any apps are running in the process list
                var searcher = new ManagementObjectSearcher(new WqlObjectQuery("SELECT * FROM Win32_Process where Description='WellaVexMonitoringService.exe'"));

                foreach (ManagementObject obj in searcher.Get())
                {
                    monitoringServiceIsRunning = false;
                }
            }
        }

        /// <summary>
        /// Downloads the package from the Monitoring/ resource under _url. It writes the package to
        /// UpdateMonitoring.zip, a path relative to the process's current directory, and
        /// FileMode.Create replaces any earlier file.
        /// </summary>
        public void GetMonitoringVersion()
        {
            _client = new RestClient(_url);

            _request = new RestRequest(Method.GET);
            _request.Resource = "Monitoring/";

            var fileContent = _client.DownloadData(_request);
            _fileStream = new FileStream("UpdateMonitoring.zip", FileMode.Create, FileAccess.Write);
            _fileStream.Write(fileContent, 0, fileContent.Length);
            _fileStream.Close();
        }

        /// <summary>
        /// Reads the zip that GetMonitoringVersion writes, so that method must run first. Every
        /// entry is unpacked into ExtractedFiles, overwriting files already there.
        /// </summary>
        public void ExtractMonitoring()
        {

            string zipToUnpack = "UpdateMonitoring.zip";
            string unpackDirectory = "ExtractedFiles";
            using (ZipFile zip1 = ZipFile.Read(zipToUnpack))
            {
                foreach (ZipEntry e in zip1)
                {
                    e.Extract(unpackDirectory, ExtractExistingFileAction.OverwriteSilently);
                }
            }
        }

        /// <summary>
        /// Finds the install folder of WellaVexMonitoringService through WMI. If no service of that
        /// name exists, updateFilesDir stays empty, nothing is copied and no error is raised.
        /// </summary>
        public void CopyMonitoring()
        {
            ManagementClass manamgementClass;
            try
            {
                manamgementClass = new ManagementClass("Win32_Service");
            }
            catch (Exception ex)
            {
                ErrorLogger.LogError("Copy | ManagementClass", ex);
                throw;
            }

            var updateFilesDir = "";

            try
            {
                foreach (ManagementObject managementObj in manamgementClass.GetInstances())
                {
                    if (managementObj.GetPropertyValue("Name").ToString() == "WellaVexMonitoringService")
                    {
                        var path = managementObj.GetPropertyValue("PathName").ToString();
                        // PathName may be quoted. For example, "C:\Svc\Mon.exe" with quotes
                        // becomes C:\Svc\Mon.exe, and GetDirectoryName below reduces it to C:\Svc.
                        updateFilesDir = path.Trim('"');
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.LogError("Copy | foreach(ManagementObject)", ex);
                throw;
            }

            if (updateFilesDir != "")
            {
                try
                {
                    updateFilesDir = Path.GetDirectoryName(updateFilesDir);

                    // Directory.GetFiles is not recursive, so only files at the top level of
                    // ExtractedFiles are copied and subfolders from the zip are left behind.
                    String[] files = Directory.GetFiles(@"ExtractedFiles");

                    if (!Directory.Exists(updateFilesDir.Trim()))
                    {
                        Directory.CreateDirectory(updateFilesDir);
                    }

                    foreach (string file in files)
                    {
                        try
                        {
                            var fileName = Path.GetFileName(file);
                            var destFile = Path.Combine(updateFilesDir, fileName);
                            if (File.Exists(destFile))
                            {
                                File.Delete(destFile);
                            }
                            File.Copy(file, destFile, true);
                        }
                        catch (Exception ex)
                        {
                            ErrorLogger.LogError("Copy | FileDelete/FileCopy", ex);
                            // Rethrowing here stops the loop, so the remaining files are not
                            // copied, and the outer catch logs the same failure a second time.
                            throw;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogger.LogError("Copy | DirectoryCreate/Delete/Copying files", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Starts the service unless it is already running or starting, then waits up to 15 seconds
        /// for Running. Failures, including the wait timing out, are logged and not rethrown.
        /// </summary>
        public void StartMonitoringService()
        {
            var serviceController = new ServiceController("WellaVexMonitoringService");
            if (serviceController.Status == ServiceControllerStatus.Running || serviceController.Status == ServiceControllerStatus.StartPending)
            {
                ErrorLogger.LogInfo("WellaVexMonitoringService already started...");
            }
            else
            {
                ErrorLogger.LogInfo("Starting WellaVexMonitoringService...");

                var timeout = TimeSpan.FromMilliseconds(15000);
                try
                {
                    serviceController.Start();
                    serviceController.WaitForStatus(ServiceControllerStatus.Running, timeout);
                }
                catch (Exception ex)
                {
                    ErrorLogger.LogError("Update | StartService", ex);
                }
            }
        }

        /// <summary>
        /// Sleeps two seconds before making a single WMI check. It returns true if at least one
        /// process has the Description WellaVexMonitoringService.exe.
        /// </summary>
        public bool IsMonitoringServiceStarted()
        {
            var monitoringServiceIsStarted = false;

            Thread.Sleep(2000);
            // Check if any apps are running in the process list
            var searcher = new ManagementObjectSearcher(new WqlObjectQuery("SELECT * FROM Win32_Process where Description='WellaVexMonitoringService.exe'"));

            foreach (ManagementObject obj in searcher.Get())
            {
                monitoringServiceIsStarted = true;
            }

            return monitoringServiceIsStarted;
        }

        /// <summary>
        /// Stops WellaVexHKServiceUpdater, the service name that ProjectInstaller registers, and
        /// waits up to five minutes. Unlike StopMonitoringService, it does not check the status
        /// first.
        /// </summary>
        public void StopUpdaterService()
        {
            var service = new ServiceController("WellaVexHKServiceUpdater");
            var timeout = TimeSpan.FromMinutes(5);
            service.Stop();
            service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
        }
    }
}
