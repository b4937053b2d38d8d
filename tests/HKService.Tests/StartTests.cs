/*
 * Runs the built service and updater executables under Mono as child processes, then checks their
 * exit codes, their console output and the text added to their log files. Each test writes its own
 * settings XML into a folder under common application data and puts the earlier file back, or
 * deletes it, in a finally block. Log assertions read only the text written after a length
 * recorded just before the run. The updater test also starts a Python package server on a loopback
 * port picked at runtime, and later starts a bare TCP responder that stands in for head office's
 * sign-in.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace HKService.Tests
{
    /// <summary>
    /// The programs as their users start them, from a console under Mono: the till service up to
    /// its demo check, and the updater against the update server stand-in.
    /// </summary>
    [Collection("till")]
    public class StartTests
    {
        /// <summary>
        /// Folder of the test assembly: the executables are looked up there, and it is the
        /// service's working directory.
        /// </summary>
        private static string Bin => Path.GetDirectoryName(typeof(StartTests).Assembly.Location);
        /// <summary>
        /// Both programs read their settings and write their logs in subfolders of this folder.
        /// </summary>
        private static string Pd => Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        [Fact]
        public void TheServiceStartsUpToTheDemoCheckAndStopsThere()
        {
            // The key written into the settings below is registered at head office, but the
            // service's store authentication does not accept it, so the run is expected to end at
            // the demo check.
            var till = Till.Create();
            string folder = Path.Combine(Pd, "PCKassaHKService");
            string settings = Path.Combine(folder, "ServerSettings.xml");
            // Null means there was no settings file before the test, so the finally block deletes
            // the file instead of restoring it.
            string saved = File.Exists(settings) ? File.ReadAllText(settings) : null;
            File.WriteAllText(settings, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<ServerSettings>\n  <WebDir>" + Pos.WebDir + "</WebDir>\n  <LicenseKey>" + till.Key + "</LicenseKey>\n</ServerSettings>\n");
            string log = Path.Combine(folder, "PCKassaHKLog.txt");
            // Pos.Tail reads from this offset, so log entries from earlier runs cannot satisfy the
            // assertions below.
            long before = Pos.Length(log);
            try
            {
                var run = Pos.Mono(Path.Combine(Bin, "HKService.exe"), Bin);
                // A nonzero exit code together with this console message shows the service stopped
                // at the licence check.
                Assert.NotEqual(0, run.code);
                Assert.Contains("Service did not start, store could not be authenticated!", run.output);
                string written = Pos.Tail(log, before);
                Assert.Contains("Starting service v. 1.0.2.6", written);
                Assert.Contains("DLR is false (demo-mode). Shutting down service. LicenseKey: '" + till.Key + "'", written);
                // The POS program's folder was found through the settings, and no store was authenticated.
                Assert.DoesNotContain("PcKassaDir could not be generated", written);
                Assert.DoesNotContain("Authenticated store", written);
            }
            finally
            {
                // Restores the earlier settings even when an assertion fails, so later tests and
                // runs see the file as it was.
                if (saved != null) File.WriteAllText(settings, saved);
                else File.Delete(settings);
            }
        }

        [Fact]
        public void TheUpdaterFetchesANewerPackageAndThenFindsNone()
        {
            Pos.LogFolders();
            string work = Path.Combine(Path.GetTempPath(), "updater-" + Pos.Unique);
            string packages = Path.Combine(work, "packages");
            Directory.CreateDirectory(packages);
            // The package holds a single entry with known text, so the extracted file's content
            // shows that this archive was unpacked.
            using (var zip = new Ionic.Zip.ZipFile())
            {
                zip.AddEntry("WellaVexMonitoringService.exe", "monitoring v2");
                zip.Save(Path.Combine(packages, "Monitoring-2.zip"));
            }
            int port;
            // Binding to port 0 makes the operating system pick a free port; the listener is
            // stopped at once so the Python server can bind that number.
            var l = new TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();

            string folder = Path.Combine(Pd, "ZalroRix");
            string settings = Path.Combine(folder, "ClientSettings.xml");
            string saved = File.Exists(settings) ? File.ReadAllText(settings) : null;
            // The default login's user name and password go into the settings; the password is
            // XML-escaped because it is concatenated into the document as text.
            var login = new BRILEVIO.Models.HkLoginSettings();
            File.WriteAllText(settings, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<ClientSettings>\n  <WebDir>" + Pos.WebDir + "</WebDir>\n  <UpdateServerUrl>http://127.0.0.1:" + port + "/</UpdateServerUrl>\n" +
                "  <LicenseKey>UPDATER-TEST</LicenseKey>\n  <HkLoginSettings><UserName>" + login.UserName + "</UserName><Password>" + System.Security.SecurityElement.Escape(login.Password) + "</Password></HkLoginSettings>\n</ClientSettings>\n");
            var server = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(Pos.Root, "stubs", "UpdateServer", "update_server.py") + "\" --port " + port + " --dir \"" + packages + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // The server's error output is read asynchronously and thrown away by an empty
            // handler.
            server.ErrorDataReceived += (o, e) => { };
            server.BeginErrorReadLine();
            try
            {
                // Polls up to 50 times at 100 ms, about five seconds, until a connection succeeds;
                // if none does, the loop just ends and the assertions fail.
                for (int i = 0; i < 50; i++)
                {
                    try { using (new TcpClient("127.0.0.1", port)) break; } catch (SocketException) { Thread.Sleep(100); }
                }
                string updateLog = Path.Combine(folder, "UpdateLog.txt");
                string errorLog = Path.Combine(folder, "ErrorLog.txt");
                long u0 = Pos.Length(updateLog), e0 = Pos.Length(errorLog);

                // A newer package: found, downloaded and extracted; the service steps need
                // Windows service control and WMI, which fail here as the code reports them.
                var run = Pos.Mono(Path.Combine(Bin, "HKServiceUpdater.exe"), work);
                Assert.Equal(0, run.code);
                // The extracted file has the entry's text, so the package was found, downloaded
                // and unpacked.
                Assert.Equal("monitoring v2", File.ReadAllText(Path.Combine(work, "ExtractedFiles", "WellaVexMonitoringService.exe")));
                string updates = Pos.Tail(updateLog, u0), errors = Pos.Tail(errorLog, e0);
                Assert.Contains("Date of latest version on server", updates);
                Assert.Contains("GetMonitoringVersion done", updates);
                Assert.Contains("ExtractMonitoring done", updates);
                // The service-control steps fail under Mono, and the updater reports them in the
                // error log while still exiting with 0.
                Assert.Contains("Update | StopMonitoringService", errors);
                Assert.Contains("Update | CopyMonitoring", errors);

                // No newer package: it ends after the check.
                u0 = new FileInfo(updateLog).Length;
                // Removing the extracted file lets the last check of this step show that the
                // second run unpacked nothing.
                File.Delete(Path.Combine(work, "ExtractedFiles", "WellaVexMonitoringService.exe"));
                run = Pos.Mono(Path.Combine(Bin, "HKServiceUpdater.exe"), work);
                Assert.Equal(0, run.code);
                updates = Pos.Tail(updateLog, u0);
                Assert.Contains("Checking for a new version", updates);
                // This step is absent from the log, so the updater found no newer package and
                // stopped after the version check.
                Assert.DoesNotContain("GetMonitoringVersion", updates);
                Assert.False(File.Exists(Path.Combine(work, "ExtractedFiles", "WellaVexMonitoringService.exe")));

                // A head office that answers the sign-in without a cookie: the updater logs the
                // retry and waits for the next one, and does not crash.
                var web = new TcpListener(System.Net.IPAddress.Loopback, 0);
                web.Start();
                // Answers each connection with an empty 200 response that sets no cookie, reading
                // up to 8192 bytes of the request and ignoring them; web.Stop makes
                // AcceptTcpClient throw, which ends the loop. The thread is a background thread,
                // so it cannot keep the test process alive.
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                            using (var c = web.AcceptTcpClient())
                            {
                                var stream = c.GetStream();
                                stream.Read(new byte[8192], 0, 8192);
                                var ok = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                                stream.Write(ok, 0, ok.Length);
                            }
                    }
                    catch (SocketException) { }
                }) { IsBackground = true }.Start();
                // No update server answers, which the updater logs.
                File.WriteAllText(settings, File.ReadAllText(settings).Replace(Pos.WebDir, "http://127.0.0.1:" + ((System.Net.IPEndPoint)web.LocalEndpoint).Port + "/api/")
                    .Replace("http://127.0.0.1:" + port + "/", "http://127.0.0.1:1/"));
                e0 = new FileInfo(errorLog).Length;
                // The updater keeps waiting to retry instead of exiting, so Pos.Mono with the
                // limit 5 throws TimeoutException; the test expects that rather than an exit code.
                Assert.Throws<TimeoutException>(() => Pos.Mono(Path.Combine(Bin, "HKServiceUpdater.exe"), work, 5));
                web.Stop();
                Assert.Contains("Retry: 1", Pos.Tail(errorLog, e0));

                // Without its settings the updater reports the missing file.
                File.Delete(settings);
                e0 = new FileInfo(errorLog).Length;
                // Even without its settings file the updater exits with 0, and it writes the
                // file's name to the error log.
                Assert.Equal(0, Pos.Mono(Path.Combine(Bin, "HKServiceUpdater.exe"), work).code);
                Assert.Contains("ClientSettings.xml", Pos.Tail(errorLog, e0));
            }
            finally
            {
                // Stops the package server whether or not the assertions passed, then restores the
                // settings file.
                server.Kill();
                if (saved != null) File.WriteAllText(settings, saved);
                else if (File.Exists(settings)) File.Delete(settings);
            }
        }
    }
}
