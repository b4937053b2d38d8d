/*
 * Declares the contract for a store-system data layer, mostly keyed by an HK.Store. It covers
 * reads for departments, items, sales, customers, suppliers and booking resources, plus writes
 * that take an API path or chain-level models, and schema helpers. The shown partial class
 * ZendeTra implements members such as CheckIfInvoiceRowsExists explicitly, so those are reached
 * only through an IZendeTra reference. Several families pair a full read with a GetLatestChanged
 * variant filtered by fromDate.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using BRILEVIO;
using PCKassaAPI;
using HK = BRILEVIO.Models;
using HKAss = BRILEVIO.Models.Assortment;
using BRILEVIO.Models;
using BRILEVIO.Enums;
namespace ZendeTra
{
    public interface IZendeTra
    {
        HK.StoreDepartment GetDepartment(int departmentId, HK.Store store);
        List<HK.StoreDepartment> GetDepartments(HK.Store store);
        bool SetDepartment(HK.ChainDepartment department, string path);
        List<HK.StoreDepartment> GetLatestChangedDepartments(DateTime fromDate, HK.Store store);

        List<HK.StoreItem> GetItem(HK.Store store, int itemId);
        List<HK.StoreItem> GetItems(HK.Store store);
        List<HK.StoreItem> GetItems(HK.Store store, IEnumerable<int> itemIds);
        List<HK.StoreItem> GetItemByItemId(HK.Store store, int itemId);
        bool SetItems(List<HK.ChainItem> chainItems);
        /// <summary>
        /// The short SetItems overload takes only chain items. This one also takes an API path,
        /// store assortments and an ignoreExistingItems flag. Both report success as a bool.
        /// </summary>
        bool SetItems(List<HK.ChainItem> chainItems, string path, List<HKAss.StoreAssortments> storeAssortments, bool ignoreExistingItems);
        bool DeleteItem(HK.ChainItem chainItem, string path);
        /// <summary>
        /// Changed-data queries come in two shapes, filtered by the same fromDate and store: one
        /// returns only item ids, the other full StoreItem rows.
        /// </summary>
        List<Int32> GetLatestChangedItemIds(DateTime fromDate, HK.Store store);
        List<HK.StoreItem> GetLatestChangedItems(DateTime fromDate, HK.Store store);
        List<Int32> GetLatestStockHistoryItemIds(DateTime fromDate, HK.Store store);
        List<HK.StoreItem> GetLatestStockHistoryItems(DateTime fromDate, HK.Store store);

        List<HK.Sales> GetInvoiceSales(int invoiceNumber, HK.Store store);
        List<HK.Sales> GetReciepts(int recieptnumber, HK.Store store);
        HK.Sales GetInvoiceSale(int invoiceNumber, HK.Store store);
        HK.Sales GetReciept(int recieptNumber, HK.Store store);
        List<HK.StoreItem> GetItemsOnLatestReciepts(HK.Store store, Int32 recieptNumber);
        List<HK.StoreItem> GetItemsOnLatestInvoices(HK.Store store, Int32 invoiceNumber);
        List<HK.StoreItem> GetItemsOnReciept(HK.Store store, int recieptNumber);
        List<HK.StoreItem> GetItemsOnInvoice(HK.Store store, int invoiceNumber);
        HK.StoreCustomer GetCustomer(HK.Store store, int customerNumber);
        List<HK.StoreCustomer> GetCustomers(HK.Store store);
        List<HK.HtmlPage> GetHtmlPages();
        List<HK.StoreCustomer> GetLatestChangedCustomers(DateTime fromDate, HK.Store store);
        HK.Supplier GetSupplierByID(HK.Store store, int supplierID);
        HK.Supplier GetSupplierByNumber(HK.Store store, string supplierNumber);
        List<HK.Supplier> GetSuppliers(HK.Store store);
        List<HK.Supplier> GetLatestChangedSuppliers(DateTime fromDate, HK.Store store);

        List<BookingCalendarResource> GetResources(Store store);
        List<BookingCalendarResourceSchedule> GetResourceSchedules(Store store);
        List<BookingCalendarResourceSchedule> GetChangedResourceSchedules(Store store);
        void DeleteChangedResourceSchedules(List<int> ids);
        List<BookingCalendarBooking> GetBookings(Store store);
        BookingCalendarBookingStatus SetBooking(BookingCalendarBooking booking, String apiPath);
        List<int> GetDeletedBookings();

        /// <summary>
        /// The connection parameter defaults to null, so callers may omit it or pass a
        /// SqlConnection of their own.
        /// </summary>
        SMSConfirm GetSMSInfo(SqlConnection con = null);

        List<int> GetAllInvoiceNos(HK.Store store);
        List<int> GetAllItemsIds(HK.Store store);

        bool IsDLR();
        void CreateMissingTables();
        void UpdateTables();

        int GetLatestRecieptNumber();
        bool CheckPCKassaApi(string path);

        bool IsSharpCustomer(string path);
        bool SetDiscountGroup(HK.Store store, HK.DiscountGroup discountGroup);
        bool DeleteDiscountGroup(HK.Store store, string discountGroupName);
        /// <summary>
        /// Unlike the bool setters, the temporary-price methods return int, and the delete is keyed
        /// by lopNr rather than by a TemporaryPrice.
        /// </summary>
        int SetTemporaryPrice(string path, HK.Store store, HK.TemporaryPrice temporaryPrice);
        int DeleteTemporaryPrice(HK.Store store, int lopNr);
        List<HK.StoreUser> GetUsers(string path, HK.Store store);
        HK.StoreUser GetUser(string path, HK.Store store, string sign);
        bool CheckIfInvoiceExists(int invoiceNumber);
        /// <summary>
        /// This is separate from CheckIfInvoiceExists: the shown implementation answers through a
        /// join on the invoice rows table, so a header without rows gives false.
        /// </summary>
        bool CheckIfInvoiceRowsExists(int invoiceNumber);
        /// <summary>
        /// Takes a PCKassaAPI.Item rather than an HK model; the shown implementation returns
        /// quietly on incomplete input.
        /// </summary>
        void UpdateAntiTheftInsurance(PCKassaAPI.Item item);
    }
}
