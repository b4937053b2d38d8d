/*
 * Carries one till service's settings between the till and head office. Its fields fall into four
 * groups: connection and logging, one interval per background job, the time each sync last ran,
 * and one IsChanged flag per last-run time. Each flag's name is its time's name with IsChanged
 * appended, and a flag means something only together with that time.
 */
using System;

namespace BRILEVIO.Models
{
    /// <summary>
    /// A till service's settings, kept at head office per licence key (butikclientsettings):
    /// the till's POS database login, its program folder, logging, the timer intervals in
    /// minutes, and the time of each sync's last run. An IsChanged flag set at head office keeps
    /// the matching time from being overwritten when the till posts its settings.
    /// </summary>
    public class ClientSettings
    {
        public string LicenseKey { get; set; }
        public string Server { get; set; }
        public string Catalog { get; set; }
        public string Password { get; set; }
        public string PcKassaDir { get; set; }
        public bool FistStart { get; set; }
        public bool LoggingEnabled { get; set; }
        public bool DetailedLoggingEnabled { get; set; }
        /// <summary>
        /// Counted in days, unlike the job intervals below, which are in minutes.
        /// </summary>
        public int FullSyncDayInterval { get; set; }

        /// <summary>
        /// Each interval belongs to one background job; these names start in lower case, unlike the
        /// other properties, so they must be matched exactly as written.
        /// </summary>
        public int heartBeatTimer { get; set; }
        public int invoiceSalesLoggingTimer { get; set; }
        public int checkRecieptsTimer { get; set; }
        public int checkMissingInvoicesTimer { get; set; }
        public int updateServiceTimer { get; set; }
        /// <summary>
        /// Has no Timer suffix, but it belongs with the intervals around it.
        /// </summary>
        public int checkSession { get; set; }
        public int departmentsTimer { get; set; }
        public int customersTimer { get; set; }
        public int suppliersTimer { get; set; }
        public int chainItemsTimer { get; set; }
        public int checkMissingItemsTimer { get; set; }
        public int bookingsTimer { get; set; }
        public int bookingCalendarResourceTimer { get; set; }
        public int bookingCalendarResourceScheduleTimer { get; set; }
        public int deliveryNotesTimer { get; set; }
        public int discountGroupsTimer { get; set; }
        public int temporaryPricesTimer { get; set; }
        public int storeUsersTimer { get; set; }

        /// <summary>
        /// Not nullable: a time that was never set reads as DateTime.MinValue, not null.
        /// </summary>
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
        /// <summary>
        /// From here on, each sync has a single time, with no full and partial pair.
        /// </summary>
        public DateTime LastPartialBookingSync { get; set; }
        public DateTime LastResourceScheduleSync { get; set; }
        public DateTime LastStockHistorySync { get; set; }
        public DateTime LastDiscountGroupSync { get; set; }

        /// <summary>
        /// A flag defaults to false, so unless head office has set it, the time the till posts is
        /// the one that counts.
        /// </summary>
        public bool LastFullItemSyncIsChanged { get; set; }
        public bool LastPartialItemSyncIsChanged { get; set; }
        public bool LastFullDepartmentSyncIsChanged { get; set; }
        public bool LastPartialDepartmentSyncIsChanged { get; set; }
        public bool LastFullCustomerSyncIsChanged { get; set; }
        public bool LastPartialCustomerSyncIsChanged { get; set; }
        public bool LastFullSupplierSyncIsChanged { get; set; }
        public bool LastPartialSupplierSyncIsChanged { get; set; }
        public bool LastFullChainItemSyncIsChanged { get; set; }
        public bool LastPartialChainItemSyncIsChanged { get; set; }
        public bool LastPartialBookingSyncIsChanged { get; set; }
        public bool LastResourceScheduleSyncIsChanged { get; set; }
        public bool LastStockHistorySyncIsChanged { get; set; }
        public bool LastDiscountGroupSyncIsChanged { get; set; }
    }
}
