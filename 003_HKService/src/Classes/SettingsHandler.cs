/*
 * Loads and saves the service's settings, which are kept in three places: ServerSettings.xml and
 * ClientSettings.xml under the common application data folder, and a client-settings record on the
 * server keyed by license key. ServerSettings.xml supplies the web address and license key, and if
 * it cannot be opened it is rebuilt from the local ClientSettings.xml. LoadSettings then fetches
 * the server record, and when the server answers 404 it first creates one from the local file.
 * Failures are written to WellaVexHKLog.txt or SettingsLog.txt.
 */
using BRILEVIO.Addons;
using BRILEVIO.Models;
using HKService.Models;
using RestSharp;
using RestSharp.Contrib;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Serialization;

namespace HKService.Classes
{
    class SettingsHandler
    {
        /// <summary>
        /// Local client settings file, relative to the common application data folder; only
        /// LoadLocalSettings reads it.
        /// </summary>
        const string RelativePath = @"\PCKassaHKService\ClientSettings.xml";
        /// <summary>
        /// Stays 'N/A' until LoadServerSettings falls back to the local settings; it appears only
        /// in LoadLocalSettings' error entry.
        /// </summary>
        private static string _licenseKey = "N/A";

        public static ServerSettings LoadServerSettings()
        {
            ServerSettings sett;

            var serializer = new XmlSerializer(typeof(ServerSettings));
            try
            {
                // Opened read-only and shared for reading, so other readers of the file do not
                // block the load.
                using (var fs = new FileStream(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\PCKassaHKService\ServerSettings.xml", FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    sett = ((ServerSettings)serializer.Deserialize(fs));
                }
            }
            catch (IOException)
            {
                // Reached for any IOException, such as a missing file or folder; malformed XML
                // raises a different exception that is not caught here. If the local settings also
                // fail to load, loc is null and this line throws.
                var loc = LoadLocalSettings();
                _licenseKey = loc.LicenseKey;
                //Make one from localSettings to make sure that LicenseKey and WebDir is correct.
                sett = new ServerSettings
                {
                    LicenseKey = loc.LicenseKey,
                    WebDir = loc.WebDir
                };
                // Writes the new file so later calls read it directly; an exception while writing
                // propagates out of this method.
                CreateServerSettings(sett);
            }

            return sett;
        }

        public static BRILEVIO.Models.ClientSettings LoadSettings(ServerSettings ss, HkLoginSettings login)
        {
            ErrorLogger el = new ErrorLogger(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\PCKassaHKService\WellaVexHKLog.txt");
            // Uses the license-key overload because ServerSettings carries no store ID; the logger
            // above has no client and only writes to the file.
            RestClient client = HkLogin.CreateClient(ss.WebDir, login.UserName, login.Password, ss.LicenseKey);

            if (client != null)
            {
                var restRequest = new RestRequest
                {
                    Method = Method.GET,
                    Resource = "/clientsettings/GetByLicenseKey/?licensekey=" + HttpUtility.UrlEncode(ss.LicenseKey),
                    RequestFormat = DataFormat.Json
                };

                // Execute<T> deserializes the JSON body into ClientSettings, and Data is returned
                // only for a 200 response.
                var response = client.Execute<BRILEVIO.Models.ClientSettings>(restRequest);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return response.Data;
                }
                //if Client not found, create it
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    // The creation status is ignored and the same GET is repeated once; if the
                    // local file cannot be read, null is passed and CreateClientSettings throws on
                    // its first field access.
                    CreateClientSettings(client, ss, LoadLocalSettings());
                    var newResponse = client.Execute<BRILEVIO.Models.ClientSettings>(restRequest);
                    if (newResponse.StatusCode == HttpStatusCode.OK)
                    {
                        return newResponse.Data;
                    }
                }
            }
            else
            {
                el.LogError("Could not create rest client!", true);
            }

            // Thrown for a null client, for any status other than 200 or 404, and when the second
            // lookup still fails.
            throw new Exception("Could not load or create settings!");
        }

        public static HttpStatusCode CreateClientSettings(RestClient client, ServerSettings ss, global::HKService.Models.ClientSettings cs)
        {
            ErrorLogger el = new ErrorLogger(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\PCKassaHKService\WellaVexHKLog.txt");
            el.LogInfo("No ClientSettings found on server, creating new!", true);

            // Connection and logging values are copied from the local file, and every timer field
            // gets the fixed starting value listed here.
            var serverSetting = new BRILEVIO.Models.ClientSettings
            {
                LicenseKey = ss.LicenseKey,
                DetailedLoggingEnabled = cs.DetailedLoggingEnabled,
                LoggingEnabled = cs.LoggingEnabled,                
                FullSyncDayInterval = cs.FullSyncDayInterval,
                FistStart = cs.FistStart,
                Catalog = cs.Catalog,
                Password = cs.Password,
                Server = cs.Server,                
                PcKassaDir = cs.PcKassaDir,
                bookingsTimer = 1,
                bookingCalendarResourceScheduleTimer = 3,
                chainItemsTimer = 3,
                checkMissingInvoicesTimer = 3,
                checkRecieptsTimer = 3,
                checkSession = 5,
                deliveryNotesTimer = 5,
                heartBeatTimer = 15,
                discountGroupsTimer = 15,
                temporaryPricesTimer = 15,
                updateServiceTimer = 15,
                storeUsersTimer = 15,
                invoiceSalesLoggingTimer = 30,
                bookingCalendarResourceTimer = 30,
                customersTimer = 60,
                departmentsTimer = 60,
                suppliersTimer = 60,
                checkMissingItemsTimer = 120,

                LastDiscountGroupSync = DateTime.SpecifyKind(cs.LastDiscountGroupSync, DateTimeKind.Utc),
                LastFullChainItemSync = DateTime.SpecifyKind(cs.LastFullChainItemSync, DateTimeKind.Utc),
                LastFullCustomerSync = DateTime.SpecifyKind(cs.LastFullCustomerSync, DateTimeKind.Utc),
                LastFullDepartmentSync = DateTime.SpecifyKind(cs.LastFullDepartmentSync, DateTimeKind.Utc),
                LastFullItemSync = DateTime.SpecifyKind(cs.LastFullItemSync, DateTimeKind.Utc),
                LastFullSupplierSync = DateTime.SpecifyKind(cs.LastFullSupplierSync, DateTimeKind.Utc),
                LastPartialBookingSync = DateTime.SpecifyKind(cs.LastPartialBookingSync, DateTimeKind.Utc),
                LastPartialChainItemSync = DateTime.SpecifyKind(cs.LastPartialChainItemSync, DateTimeKind.Utc),
                LastPartialCustomerSync = DateTime.SpecifyKind(cs.LastPartialCustomerSync, DateTimeKind.Utc),
                LastPartialDepartmentSync = DateTime.SpecifyKind(cs.LastPartialDepartmentSync, DateTimeKind.Utc),
                LastPartialItemSync = DateTime.SpecifyKind(cs.LastPartialItemSync, DateTimeKind.Utc),
                LastPartialSupplierSync = DateTime.SpecifyKind(cs.LastPartialSupplierSync, DateTimeKind.Utc),
                LastResourceScheduleSync = DateTime.SpecifyKind(cs.LastResourceScheduleSync, DateTimeKind.Utc),
                LastStockHistorySync = DateTime.SpecifyKind(cs.LastStockHistorySync, DateTimeKind.Utc),

                LastDiscountGroupSyncIsChanged = false,
                LastFullChainItemSyncIsChanged = false,
                LastFullCustomerSyncIsChanged = false,
                LastFullDepartmentSyncIsChanged = false,
                LastFullItemSyncIsChanged = false,
                LastFullSupplierSyncIsChanged = false,
                LastPartialBookingSyncIsChanged = false,
                LastPartialChainItemSyncIsChanged = false,
                LastPartialCustomerSyncIsChanged = false,
                LastPartialDepartmentSyncIsChanged = false,
                LastPartialItemSyncIsChanged = false,
                LastPartialSupplierSyncIsChanged = false,
                LastResourceScheduleSyncIsChanged = false,
                LastStockHistorySyncIsChanged = false
            };

            var restRequest = new RestRequest
            {
                Method = Method.POST,
                Resource = "/clientsettings/post",
                RequestFormat = DataFormat.Json
            };

            restRequest.AddBody(serverSetting);

            var response = client.Execute(restRequest);
            // Creation is expected to answer 201 Created; any other status is logged with the full
            // response details and still returned.
            if (response.StatusCode != HttpStatusCode.Created)
            {
                el.LogError("Could not create Clientsettings on server:\n" + response.StatusDescription + ": " + response.ErrorMessage + " Exception: " + response.ErrorException + " Content: " + response.Content, true);
            }

            return response.StatusCode;
        }

        public static void SaveSettings(BRILEVIO.Models.ClientSettings cs, string module, ServerSettings ss, HkLoginSettings login)
        {
            // A null client from a failed login makes the Execute below throw to the caller.
            var client = HkLogin.CreateClient(ss.WebDir, login.UserName, login.Password, ss.LicenseKey);

            var restRequest = new RestRequest
            {
                Method = Method.POST,
                Resource = "/clientsettings/post",
                RequestFormat = DataFormat.Json
            };

            restRequest.AddBody(cs);

            var response = client.Execute(restRequest);

            // CreateClientSettings posts to the same endpoint but expects 201; here success means
            // 200, and any other status is only logged, with the module name as context.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                var el = new ErrorLogger(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\PCKassaHKService\WellaVexHKLog.txt");
                el.LogError(string.Format("Couldn't update wellavexdir for ClientSettings to database | LicenseKey: '{0}', Module: {1}", ss.LicenseKey, module), true);
            }
        }

        public static void CreateServerSettings(ServerSettings ss)
        {
            try
            {
                ErrorLogger el = new ErrorLogger(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\PCKassaHKService\WellaVexHKLog.txt");
                el.LogInfo("No ServerSettings found, creating new!", true);

                XmlSerializer serializer = new XmlSerializer(typeof(ServerSettings));
                // A StreamWriter built from a path creates the file or overwrites an existing one;
                // a missing PCKassaHKService folder throws, which is logged to SettingsLog.txt and
                // rethrown.
                using (var writer = new StreamWriter(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\PCKassaHKService\ServerSettings.xml"))
                {
                    serializer.Serialize(writer, ss);
                }
            }
            catch (Exception ex)
            {
                ErrorLogger el = new ErrorLogger(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\PCKassaHKService\SettingsLog.txt");
                el.LogError(ex, "ClientSettings SaveSettings", true);
                throw;
            }
        }

        public static global::HKService.Models.ClientSettings LoadLocalSettings()
        {            
            UTF8Encoding byteConverter = new UTF8Encoding();
            // The local file stores Password encrypted; this key and IV build the cTripleDES
            // instance whose Decrypt call below restores it.
            byte[] preEncryptionKEY = byteConverter.GetBytes("PLACEHOLDER_TDES_KEY_24B");
            byte[] preEncryptionIV = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            cTripleDES encrypter = new cTripleDES(preEncryptionKEY, preEncryptionIV);

            try
            {
                var serializer = new XmlSerializer(typeof(global::HKService.Models.ClientSettings));
                FileStream fs = null;
                try
                {
                    // Opened with FileShare.None, so the open fails while any other process has
                    // the file open; that failure is caught below and yields null.
                    fs = new FileStream(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + RelativePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                    using (var reader = new StreamReader(fs))
                    {
                        var settings = ((global::HKService.Models.ClientSettings)serializer.Deserialize(reader));
                        // Only Password is decrypted; every other field is returned as read from
                        // the XML.
                        settings.Password = encrypter.Decrypt(settings.Password);
                        return settings;
                    }
                }
                finally
                {
                    // Disposes the stream even if reading or deserialization throws; disposing it
                    // again after the reader has closed it is harmless.
                    if (fs != null)
                        fs.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Every failure, including a missing file or a password that cannot be decrypted,
                // is logged and turned into a null return, so callers must check for null.
                ErrorLogger el = new ErrorLogger(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\PCKassaHKService\SettingsLog.txt");
                el.LogError(ex, string.Format("ClientSettings LoadSettings | LicenseKey: '{0}'",_licenseKey), true);
            }

            return null;
        }
    }
}
