/*
 * Holds one row of client settings: a directory and server details, logging switches, a day
 * interval, fourteen sync timestamps each paired with an IsChanged flag, and a set of int timer
 * values. Every field is a plain auto-property, so writing a timestamp does not touch its matching
 * flag; code that changes one must set the other itself.
 */
using System;

namespace BRILEVIO.Entities
{
    public partial class butikclientsettings
    {
        public int id { get; set; }
        public string PcKassaDir { get; set; }
        /// <summary>
        /// Like every bool here, FistStart is false on a new instance until it is set.
        /// </summary>
        public bool FistStart { get; set; }
        public string Server { get; set; }
        public string Catalog { get; set; }
        public string Password { get; set; }
        public bool LoggingEnabled { get; set; }
        public bool DetailedLoggingEnabled { get; set; }
        /// <summary>
        /// There is no range check here, so zero or a negative FullSyncDayInterval is kept as set.
        /// </summary>
        public int FullSyncDayInterval { get; set; }
        /// <summary>
        /// These DateTime values are not nullable, so an unset one reads DateTime.MinValue rather
        /// than null; compare against that value to spot a timestamp never written.
        /// </summary>
        public System.DateTime LastFullItemSync { get; set; }
        public System.DateTime LastPartialItemSync { get; set; }
        public System.DateTime LastFullDepartmentSync { get; set; }
        public System.DateTime LastPartialDepartmentSync { get; set; }
        public System.DateTime LastFullCustomerSync { get; set; }
        public System.DateTime LastPartialCustomerSync { get; set; }
        public System.DateTime LastFullSupplierSync { get; set; }
        public System.DateTime LastPartialSupplierSync { get; set; }
        public System.DateTime LastFullChainItemSync { get; set; }
        public System.DateTime LastPartialChainItemSync { get; set; }
        /// <summary>
        /// From here on each kind has a single timestamp, with no Full and Partial pair like the
        /// ones above.
        /// </summary>
        public System.DateTime LastPartialBookingSync { get; set; }
        public System.DateTime LastResourceScheduleSync { get; set; }
        public System.DateTime LastStockHistorySync { get; set; }
        public System.DateTime LastDiscountGroupSync { get; set; }
        /// <summary>
        /// The timer fields are plain ints with no unit or range stated here; each defaults to 0 on
        /// a new instance.
        /// </summary>
        public int heartBeatTimer { get; set; }
        public int invoiceSalesLoggingTimer { get; set; }
        public int checkRecieptsTimer { get; set; }
        public int checkMissingInvoicesTimer { get; set; }
        public int updateServiceTimer { get; set; }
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
        public string LicenseKey { get; set; }
        /// <summary>
        /// Each IsChanged flag matches one timestamp above in name and order, from LastFullItemSync
        /// to LastDiscountGroupSync; all fourteen start false.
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
