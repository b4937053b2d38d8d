namespace HKService.Models
{
    using System;

    using BRILEVIO.Models;

    /// <summary>
    /// ClientSettings class
    /// </summary>
    public class ClientSettings
    {
        /// <summary>
        /// Gets or sets the WebDir
        /// </summary>
        public string WebDir { get; set; }

        /// <summary>
        /// Gets or sets the licensekey
        /// </summary>
        public string LicenseKey { get; set; }

        /// <summary>
        /// Gets or sets the PCKassa dir
        /// </summary>
        public string PcKassaDir { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the initial setup has been done.
        /// </summary>
        public bool FistStart { get; set; }

        /// <summary>
        /// Gets or sets the server.
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// Gets or sets the catalog.
        /// </summary>
        public string Catalog { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the logging.
        /// </summary>
        public bool LoggingEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [detailed logging enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [detailed logging enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool DetailedLoggingEnabled { get; set; }

        /// <summary>
        /// Gets or sets the schedule settings.
        /// </summary>
        public ScheduleSettings ScheduleSettings { get; set; }

        /// <summary>
        /// Gets or sets the HkLoginSettings.
        /// </summary>
        public HkLoginSettings HkLoginSettings { get; set; }

        /// <summary>
        /// Interval in days for full sync
        /// </summary>
        public int FullSyncDayInterval { get; set; }

        /// <summary>
        /// Time stamp for the last full item sync
        /// </summary>
        public DateTime LastFullItemSync { get; set; }

        /// <summary>
        /// Time stamp for the last partial item sync
        /// </summary>
        public DateTime LastPartialItemSync { get; set; }

        /// <summary>
        /// Time stamp for the last full department sync
        /// </summary>
        public DateTime LastFullDepartmentSync { get; set; }

        /// <summary>
        /// Time stamp for the last partial department sync
        /// </summary>
        public DateTime LastPartialDepartmentSync { get; set; }

        /// <summary>
        /// Time stamp for the last full customer sync.
        /// </summary>
        public DateTime LastFullCustomerSync { get; set; }

        /// <summary>
        /// Time stamp for the last partial customer sync
        /// </summary>
        public DateTime LastPartialCustomerSync { get; set; }

        /// <summary>
        /// Time stamp for the last full supplier sync
        /// </summary>
        /// <value>
        /// The last full supplier sync.
        /// </value>
        public DateTime LastFullSupplierSync { get; set; }

        /// <summary>
        /// Time stamp for the last partial supplier sync.
        /// </summary>
        /// <value>
        /// The last partial supplier sync.
        /// </value>
        public DateTime LastPartialSupplierSync { get; set; }

        /// <summary>
        /// Time stamp for the last full chainitem sync
        /// </summary>
        public DateTime LastFullChainItemSync { get; set; }

        /// <summary>
        /// Time stamp for the last partial chainitem sync
        /// </summary>
        public DateTime LastPartialChainItemSync { get; set; }

        /// <summary>
        /// Time stamp for the last partial booking sync
        /// </summary>
        public DateTime LastPartialBookingSync { get; set; }

        /// <summary>
        /// Time stamp for the last PCKassa Resource Schedule sync
        /// </summary>
        public DateTime LastResourceScheduleSync { get; set; }

        /// <summary>
        /// Time stamp for the last StockHistory sync
        /// </summary>
        public DateTime LastStockHistorySync { get; set; }

        /// <summary>
        /// Time stamp for last discount group sync
        /// </summary>
        public DateTime LastDiscountGroupSync { get; set; }
    }
}
