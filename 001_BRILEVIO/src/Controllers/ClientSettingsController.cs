/*
 * Serves per-licence-key client settings over Web API, backed by the butikclientsettings table in
 * FENNENOREntities. GetByLicenseKey reads one row and returns it as a ClientSettings model with
 * the password decrypted. Post either inserts a new row, encrypting the password and filling zero
 * timers with defaults, or makes a narrow update to an existing row. Delete removes the row.
 * Encryption and decryption build the same key and IV, so a password stored by Post can be read
 * back only while both stay identical. Every stored sync timestamp passes through
 * ValidateDateTime, which raises years before 1980 to the start of 1980.
 */
#region Using Directives

using BRILEVIO.Addons;
using BRILEVIO.Entities;
using BRILEVIO.Models;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;

#endregion

namespace BRILEVIO.Controllers
{
    /// <summary>
    /// All three actions carry [Authorize], so callers that are not authenticated are rejected
    /// before any database work starts.
    /// </summary>
    public class ClientSettingsController : ApiController
    {
        // GET /api/clientsettings/GetByLicenseKey/?licensekey=
        // The till service's settings for its licence key, with the database password decrypted
        // (Post stores it encrypted); 404 when the key has none, so the till posts its defaults.
        [Authorize]
        public HttpResponseMessage GetByLicenseKey(string licensekey)
        {
            // Each request gets its own context, which is disposed when the using block ends. The
            // response therefore copies fields into a new ClientSettings instead of returning the
            // tracked entity.
            using (FENNENOREntities entities = new FENNENOREntities())
            {
                // FirstOrDefault means that if several rows share a licence key, only the first
                // one the database returns is used. Post and Delete match on the key in the same
                // way.
                var b = entities.butikclientsettings.Where(c => c.LicenseKey == licensekey).FirstOrDefault();

                if (b == null)
                    return Request.CreateResponse(HttpStatusCode.NotFound);

                // The key is the UTF-8 bytes of the literal and the IV is eight zero bytes. Both
                // must stay byte-for-byte equal to the values built in Post, or Decrypt will not
                // recover the passwords that Post encrypted.
                UTF8Encoding encoding = new UTF8Encoding();
                byte[] key = encoding.GetBytes("REPLACE_WITH_24_BYTE_KEY");
                byte[] iv = new byte[8] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

                cTripleDES d3 = new cTripleDES(key, iv);

                // Every column is copied across one by one, including the timers, sync timestamps
                // and IsChanged flags. Only Password is transformed on the way out.
                var cs = new ClientSettings()
                {
                    LicenseKey = b.LicenseKey,
                    Server = b.Server,
                    Catalog = b.Catalog,
                    Password = d3.Decrypt(b.Password),
                    PcKassaDir = b.PcKassaDir,
                    FistStart = b.FistStart,
                    LoggingEnabled = b.LoggingEnabled,
                    DetailedLoggingEnabled = b.DetailedLoggingEnabled,
                    FullSyncDayInterval = b.FullSyncDayInterval,

                    heartBeatTimer = b.heartBeatTimer,
                    invoiceSalesLoggingTimer = b.invoiceSalesLoggingTimer,
                    checkRecieptsTimer = b.checkRecieptsTimer,
                    checkMissingInvoicesTimer = b.checkMissingInvoicesTimer,
                    updateServiceTimer = b.updateServiceTimer,
                    checkSession = b.checkSession,
                    departmentsTimer = b.departmentsTimer,
                    customersTimer = b.customersTimer,
                    suppliersTimer = b.suppliersTimer,
                    chainItemsTimer = b.chainItemsTimer,
                    checkMissingItemsTimer = b.checkMissingItemsTimer,
                    bookingsTimer = b.bookingsTimer,
                    bookingCalendarResourceTimer = b.bookingCalendarResourceTimer,
                    bookingCalendarResourceScheduleTimer = b.bookingCalendarResourceScheduleTimer,
                    deliveryNotesTimer = b.deliveryNotesTimer,
                    discountGroupsTimer = b.discountGroupsTimer,
                    temporaryPricesTimer = b.temporaryPricesTimer,
                    storeUsersTimer = b.storeUsersTimer,

                    LastFullItemSync = b.LastFullItemSync,
                    LastPartialItemSync = b.LastPartialItemSync,
                    LastFullDepartmentSync = b.LastFullDepartmentSync,
                    LastPartialDepartmentSync = b.LastPartialDepartmentSync,
                    LastFullCustomerSync = b.LastFullCustomerSync,
                    LastPartialCustomerSync = b.LastPartialCustomerSync,
                    LastFullSupplierSync = b.LastFullSupplierSync,
                    LastPartialSupplierSync = b.LastPartialSupplierSync,
                    LastFullChainItemSync = b.LastFullChainItemSync,
                    LastPartialChainItemSync = b.LastPartialChainItemSync,
                    LastPartialBookingSync = b.LastPartialBookingSync,
                    LastResourceScheduleSync = b.LastResourceScheduleSync,
                    LastStockHistorySync = b.LastStockHistorySync,
                    LastDiscountGroupSync = b.LastDiscountGroupSync,

                    LastFullItemSyncIsChanged = b.LastFullItemSyncIsChanged,
                    LastPartialItemSyncIsChanged = b.LastPartialItemSyncIsChanged,
                    LastFullDepartmentSyncIsChanged = b.LastFullDepartmentSyncIsChanged,
                    LastPartialDepartmentSyncIsChanged = b.LastPartialDepartmentSyncIsChanged,
                    LastFullCustomerSyncIsChanged = b.LastFullCustomerSyncIsChanged,
                    LastPartialCustomerSyncIsChanged = b.LastPartialCustomerSyncIsChanged,
                    LastFullSupplierSyncIsChanged = b.LastFullSupplierSyncIsChanged,
                    LastPartialSupplierSyncIsChanged = b.LastPartialSupplierSyncIsChanged,
                    LastFullChainItemSyncIsChanged = b.LastFullChainItemSyncIsChanged,
                    LastPartialChainItemSyncIsChanged = b.LastPartialChainItemSyncIsChanged,
                    LastPartialBookingSyncIsChanged = b.LastPartialBookingSyncIsChanged,
                    LastResourceScheduleSyncIsChanged = b.LastResourceScheduleSyncIsChanged,
                    LastStockHistorySyncIsChanged = b.LastStockHistorySyncIsChanged,
                    LastDiscountGroupSyncIsChanged = b.LastDiscountGroupSyncIsChanged
                };

                return Request.CreateResponse(HttpStatusCode.OK, cs);
            }
        }

        // POST /api/clientsettings
        [Authorize]
        public HttpResponseMessage Post(ClientSettings cs)
        {
            using (FENNENOREntities entities = new FENNENOREntities())
            {
                // Whether a row already exists for the posted licence key decides between the
                // update branch and the insert branch.
                var clientsetting = entities.butikclientsettings.Where(b => b.LicenseKey == cs.LicenseKey).FirstOrDefault();

                if (clientsetting != null)
                {
                    // On update, only PcKassaDir and the sync timestamps are taken from the
                    // request. Server, Catalog, Password, the logging flags, every timer and the
                    // IsChanged flags themselves stay as stored.
                    clientsetting.PcKassaDir = cs.PcKassaDir;

                    // Each of the fourteen blocks pairs one IsChanged flag with its own timestamp.
                    // A true flag keeps the stored timestamp, and the posted one is ignored.
                    // Example: with LastDiscountGroupSyncIsChanged true, a posted
                    // LastDiscountGroupSync is dropped, and GetByLicenseKey keeps returning the
                    // stored value.
                    if (!clientsetting.LastDiscountGroupSyncIsChanged)
                    {
                        clientsetting.LastDiscountGroupSync = ValidateDateTime(cs.LastDiscountGroupSync);
                    }

                    if (!clientsetting.LastFullChainItemSyncIsChanged)
                    {
                        clientsetting.LastFullChainItemSync = ValidateDateTime(cs.LastFullChainItemSync);
                    }

                    if (!clientsetting.LastFullCustomerSyncIsChanged)
                    {
                        clientsetting.LastFullCustomerSync = ValidateDateTime(cs.LastFullCustomerSync);
                    }

                    if (!clientsetting.LastFullDepartmentSyncIsChanged)
                    {
                        clientsetting.LastFullDepartmentSync = ValidateDateTime(cs.LastFullDepartmentSync);
                    }

                    if (!clientsetting.LastFullItemSyncIsChanged)
                    {
                        clientsetting.LastFullItemSync = ValidateDateTime(cs.LastFullItemSync);
                    }

                    if (!clientsetting.LastFullSupplierSyncIsChanged)
                    {
                        clientsetting.LastFullSupplierSync = ValidateDateTime(cs.LastFullSupplierSync);
                    }

                    if (!clientsetting.LastPartialBookingSyncIsChanged)
                    {
                        clientsetting.LastPartialBookingSync = ValidateDateTime(cs.LastPartialBookingSync);
                    }

                    if (!clientsetting.LastPartialChainItemSyncIsChanged)
                    {
                        clientsetting.LastPartialChainItemSync = ValidateDateTime(cs.LastPartialChainItemSync);
                    }

                    if (!clientsetting.LastPartialCustomerSyncIsChanged)
                    {
                        clientsetting.LastPartialCustomerSync = ValidateDateTime(cs.LastPartialCustomerSync);
                    }

                    if (!clientsetting.LastPartialDepartmentSyncIsChanged)
                    {
                        clientsetting.LastPartialDepartmentSync = ValidateDateTime(cs.LastPartialDepartmentSync);
                    }

                    if (!clientsetting.LastPartialItemSyncIsChanged)
                    {
                        clientsetting.LastPartialItemSync = ValidateDateTime(cs.LastPartialItemSync);
                    }

                    if (!clientsetting.LastPartialSupplierSyncIsChanged)
                    {
                        clientsetting.LastPartialSupplierSync = ValidateDateTime(cs.LastPartialSupplierSync);
                    }

                    if (!clientsetting.LastResourceScheduleSyncIsChanged)
                    {
                        clientsetting.LastResourceScheduleSync = ValidateDateTime(cs.LastResourceScheduleSync);
                    }

                    if (!clientsetting.LastStockHistorySyncIsChanged)
                    {
                        clientsetting.LastStockHistorySync = ValidateDateTime(cs.LastStockHistorySync);
                    }

                    // SaveChanges returns the number of rows written. When nothing differs from
                    // the stored row it returns 0, and the caller gets 304 NotModified instead of
                    // 200.
                    var result = entities.SaveChanges();

                    if (result > 0)
                        return Request.CreateResponse(HttpStatusCode.OK);
                    else
                        return Request.CreateResponse(HttpStatusCode.NotModified);
                }
                else
                {

                    UTF8Encoding encoding = new UTF8Encoding();
                    byte[] key = encoding.GetBytes("REPLACE_WITH_24_BYTE_KEY");
                    byte[] iv = new byte[8] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

                    cTripleDES d3 = new cTripleDES(key, iv);

                    // The password is encrypted only on insert. The update branch never changes
                    // the stored password.
                    string encrypted = d3.Encrypt(cs.Password);

                    // Zero timer values are replaced by per-timer defaults, and any other value is
                    // kept as sent. Example: heartBeatTimer 0 is stored as 15, heartBeatTimer 7
                    // stays 7, and checkMissingItemsTimer 0 becomes 120. FullSyncDayInterval has
                    // no default and is stored even when it is 0. Timestamps are clamped, and
                    // IsChanged flags are taken as posted.
                    var bcs = new butikclientsettings()
                    {
                        LicenseKey = cs.LicenseKey,
                        Server = cs.Server,
                        PcKassaDir = cs.PcKassaDir,
                        Password = encrypted,
                        LoggingEnabled = cs.LoggingEnabled,
                        FistStart = cs.FistStart,
                        DetailedLoggingEnabled = cs.DetailedLoggingEnabled,
                        Catalog = cs.Catalog,
                        bookingsTimer = (cs.bookingsTimer == 0) ? 1 : cs.bookingsTimer,
                        bookingCalendarResourceScheduleTimer = (cs.bookingCalendarResourceScheduleTimer == 0) ? 3 : cs.bookingCalendarResourceScheduleTimer,
                        chainItemsTimer = (cs.chainItemsTimer == 0) ? 3 : cs.chainItemsTimer,
                        checkMissingInvoicesTimer = (cs.checkMissingInvoicesTimer == 0) ? 3 : cs.checkMissingInvoicesTimer,
                        checkRecieptsTimer = (cs.checkRecieptsTimer == 0) ? 3 : cs.checkRecieptsTimer,
                        checkSession = (cs.checkSession == 0) ? 5 : cs.checkSession,
                        deliveryNotesTimer = (cs.deliveryNotesTimer == 0) ? 5 : cs.deliveryNotesTimer,
                        heartBeatTimer = (cs.heartBeatTimer == 0) ? 15 : cs.heartBeatTimer,
                        discountGroupsTimer = (cs.discountGroupsTimer == 0) ? 15 : cs.discountGroupsTimer,
                        temporaryPricesTimer = (cs.temporaryPricesTimer == 0) ? 15 : cs.temporaryPricesTimer,
                        updateServiceTimer = (cs.updateServiceTimer == 0) ? 15 : cs.updateServiceTimer,
                        storeUsersTimer = (cs.storeUsersTimer == 0) ? 15 : cs.storeUsersTimer,
                        invoiceSalesLoggingTimer = (cs.invoiceSalesLoggingTimer == 0) ? 30 : cs.invoiceSalesLoggingTimer,
                        bookingCalendarResourceTimer = (cs.bookingCalendarResourceTimer == 0) ? 30 : cs.bookingCalendarResourceTimer,

                        customersTimer = (cs.customersTimer == 0) ? 60 : cs.customersTimer,
                        departmentsTimer = (cs.departmentsTimer == 0) ? 60 : cs.departmentsTimer,
                        suppliersTimer = (cs.suppliersTimer == 0) ? 60 : cs.suppliersTimer,
                        checkMissingItemsTimer = (cs.checkMissingItemsTimer == 0) ? 120 : cs.checkMissingItemsTimer,
                        FullSyncDayInterval = cs.FullSyncDayInterval,

                        LastDiscountGroupSync = ValidateDateTime(cs.LastDiscountGroupSync),
                        LastFullChainItemSync = ValidateDateTime(cs.LastFullChainItemSync),
                        LastFullCustomerSync = ValidateDateTime(cs.LastFullCustomerSync),
                        LastFullDepartmentSync = ValidateDateTime(cs.LastFullDepartmentSync),
                        LastFullItemSync = ValidateDateTime(cs.LastFullItemSync),
                        LastFullSupplierSync = ValidateDateTime(cs.LastFullSupplierSync),
                        LastPartialBookingSync = ValidateDateTime(cs.LastPartialBookingSync),
                        LastPartialChainItemSync = ValidateDateTime(cs.LastPartialChainItemSync),
                        LastPartialCustomerSync = ValidateDateTime(cs.LastPartialCustomerSync),
                        LastPartialDepartmentSync = ValidateDateTime(cs.LastPartialDepartmentSync),
                        LastPartialItemSync = ValidateDateTime(cs.LastPartialItemSync),
                        LastPartialSupplierSync = ValidateDateTime(cs.LastPartialSupplierSync),
                        LastResourceScheduleSync = ValidateDateTime(cs.LastResourceScheduleSync),
                        LastStockHistorySync = ValidateDateTime(cs.LastStockHistorySync),

                        LastDiscountGroupSyncIsChanged = cs.LastDiscountGroupSyncIsChanged,
                        LastFullChainItemSyncIsChanged = cs.LastFullChainItemSyncIsChanged,
                        LastFullCustomerSyncIsChanged = cs.LastFullCustomerSyncIsChanged,
                        LastFullDepartmentSyncIsChanged = cs.LastFullDepartmentSyncIsChanged,
                        LastFullItemSyncIsChanged = cs.LastFullItemSyncIsChanged,
                        LastFullSupplierSyncIsChanged = cs.LastFullSupplierSyncIsChanged,
                        LastPartialBookingSyncIsChanged = cs.LastPartialBookingSyncIsChanged,
                        LastPartialChainItemSyncIsChanged = cs.LastPartialChainItemSyncIsChanged,
                        LastPartialCustomerSyncIsChanged = cs.LastPartialCustomerSyncIsChanged,
                        LastPartialDepartmentSyncIsChanged = cs.LastPartialDepartmentSyncIsChanged,
                        LastPartialItemSyncIsChanged = cs.LastPartialItemSyncIsChanged,
                        LastPartialSupplierSyncIsChanged = cs.LastPartialSupplierSyncIsChanged,
                        LastResourceScheduleSyncIsChanged = cs.LastResourceScheduleSyncIsChanged,
                        LastStockHistorySyncIsChanged = cs.LastStockHistorySyncIsChanged
                    }; ;

                    // The row is inserted only at SaveChanges, so nothing reaches the database if
                    // the object initializer above throws.
                    entities.butikclientsettings.Add(bcs);

                    // Any exception from SaveChanges is rethrown unchanged, so a failed insert
                    // ends the request with an error instead of 201 Created.
                    try
                    {
                        entities.SaveChanges();
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                    return Request.CreateResponse(HttpStatusCode.Created);
                }
            }
        }

        /// <summary>
        /// Clamps a date so it is never earlier than 1980-01-01. Example: an unset DateTime (year
        /// 1) or 1979-12-31 both become 1980-01-01 00:00 UTC, while 1980-06-01 passes through
        /// unchanged. The clamped value has DateTimeKind.Utc, while a passed-through value keeps
        /// the Kind it arrived with.
        /// </summary>
        private DateTime ValidateDateTime(DateTime validate)
        {
            if (validate.Year < 1980)
            {
                return new DateTime(1980, 01, 01, 0, 0, 0, DateTimeKind.Utc);
            }
            else
            {
                return validate;
            }
        }
        //DELETE /api/clientsettings/licensekey

        [Authorize]
        public HttpResponseMessage Delete(string licensekey)
        {
            using (FENNENOREntities entities = new FENNENOREntities())
            {
                var cs = entities.butikclientsettings.Where(b => b.LicenseKey == licensekey).FirstOrDefault();

                if (cs != null)
                {
                    // Remove only marks the row for deletion, and SaveChanges performs it. A count
                    // other than exactly 1 is reported as 304 NotModified, unlike Post, which
                    // treats any positive count as success.
                    entities.butikclientsettings.Remove(cs);

                    var result = entities.SaveChanges();

                    if (result == 1)
                        return Request.CreateResponse(HttpStatusCode.OK);
                    else
                        return Request.CreateResponse(HttpStatusCode.NotModified);
                }
                else
                {
                    // A missing key gives 404, so deleting the same key twice returns OK and then
                    // NotFound.
                    return Request.CreateResponse(HttpStatusCode.NotFound);
                }
            }

        }

    }
}
