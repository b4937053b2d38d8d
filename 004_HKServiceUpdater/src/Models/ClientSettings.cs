/*
 * Holds the client's configuration values: connection and login data, logging switches, schedule
 * counts and the times of the last full and partial sync for each kind of data. CopySettings
 * returns a separate instance. Every property is copied, and the two nested objects,
 * ScheduleSettings and HkLoginSettings, are rebuilt rather than shared, so changing them on the
 * copy leaves the original untouched.
 */
using System;

namespace HKServiceUpdater.Models
{
    public class ClientSettings
    {
        public string WebDir { get; set; }
        public string UpdateServerUrl { get; set; }
        public string LicenseKey { get; set; }
        public string WellaVexDir { get; set; }
        public bool FistStart { get; set; }
        public string Server { get; set; }
        public string Catalog { get; set; }
        public string Password { get; set; }
        public bool LoggingEnabled { get; set; }
        public bool DetailedLoggingEnabled { get; set; }
        public ScheduleSettings ScheduleSettings { get; set; }
        public HkLoginSettings HkLoginSettings { get; set; }
        public int FullSyncDayInterval { get; set; }
        public DateTime LastFullItemSync { get; set; }
        public DateTime LastPartialItemSync { get; set; }
        public DateTime LastFullDepartmentSync { get; set; }
        public DateTime LastPartialDepartmentSync { get; set; }
        public DateTime LastFullCustomerSync { get; set; }
        public DateTime LastPartialCustomerSync { get; set; }
        public DateTime LastFullSupplierSync { get; set; }
        public DateTime LastPartialSupplierSync { get; set; }
        public DateTime LastFullChainItemSync { get; set; }
        public DateTime LastPartialChainItemSync { get; set; }
        public DateTime LastPartialBookingSync { get; set; }

        /// <summary>
        /// Both ScheduleSettings and HkLoginSettings must be non-null on the source, because their
        /// members are read without a check and a null one throws NullReferenceException. A
        /// property added to ClientSettings is not copied unless a line for it is added here.
        /// </summary>
        internal ClientSettings CopySettings()
        {
            var copySettings = new ClientSettings();
            copySettings.WebDir = WebDir;
            copySettings.UpdateServerUrl = UpdateServerUrl;
            copySettings.LicenseKey = LicenseKey;
            copySettings.WellaVexDir = WellaVexDir;
            copySettings.FistStart = FistStart;
            copySettings.Server = Server;
            copySettings.Catalog = Catalog;
            copySettings.Password = Password;
            copySettings.LoggingEnabled = LoggingEnabled;
            copySettings.DetailedLoggingEnabled = DetailedLoggingEnabled;
            // A new object is built, so that, for example, setting SendReciepts to 5 on the copy
            // leaves the original's value as it was.
            copySettings.ScheduleSettings = new ScheduleSettings()
            {
                MissingReciepts = ScheduleSettings.MissingReciepts,
                SendReciepts = ScheduleSettings.SendReciepts
            };
            // The login pair is rebuilt the same way. The strings themselves can be shared because
            // .NET strings are immutable.
            copySettings.HkLoginSettings = new HkLoginSettings()
            {
                UserName = HkLoginSettings.UserName,
                Password = HkLoginSettings.Password
            };
            // DateTime and int are value types, so these plain assignments already give
            // independent copies.
            copySettings.FullSyncDayInterval = FullSyncDayInterval;
            copySettings.LastFullItemSync = LastFullItemSync;
            copySettings.LastPartialItemSync = LastPartialItemSync;
            copySettings.LastFullDepartmentSync = LastFullDepartmentSync;
            copySettings.LastPartialDepartmentSync = LastPartialDepartmentSync;
            copySettings.LastFullCustomerSync = LastFullCustomerSync;
            copySettings.LastPartialCustomerSync = LastPartialCustomerSync;
            copySettings.LastFullSupplierSync = LastFullSupplierSync;
            copySettings.LastPartialSupplierSync = LastPartialSupplierSync;
            copySettings.LastFullChainItemSync = LastFullChainItemSync;
            copySettings.LastPartialChainItemSync = LastPartialChainItemSync;
            copySettings.LastPartialBookingSync = LastPartialBookingSync;
            return copySettings;
        }
    }

    public class HkLoginSettings
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class ScheduleSettings
    {
        public int SendReciepts { get; set;}
        public int MissingReciepts { get; set; }
    }
}
