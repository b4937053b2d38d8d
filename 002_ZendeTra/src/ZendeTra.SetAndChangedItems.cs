/*
 * Pushes chain item data into a PC-Kassa point-of-sale database and reads back which items changed
 * in the store's SQL database. SetItems opens a PCKassaAPI client for the given path and, for each
 * chain item, finds or creates its department and supplier. It then builds the POS item and saves,
 * updates or deletes it according to the store assortments. The query methods collect integer
 * Varukod values from sales, return, invoice, change or stock history tables. Most of them then
 * pass those ids in pages of 100 to GetItems to build StoreItem results.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using BRILEVIO;
using BRILEVIO.Enums;
using BRILEVIO.Models;
using BRILEVIO.Models.Assortment;
using PCKassaAPI;
using ZendeTra.HelpClasses;
using Department = PCKassaAPI.Department;
using Supplier = PCKassaAPI.Supplier;
using Unit = PCKassaAPI.Unit;

namespace ZendeTra
{
    public sealed partial class ZendeTra : IZendeTra
    {
        /// <summary>
        /// Items are handled one at a time in list order. The department and supplier lists are
        /// loaded once and extended in memory, so later items in the same call reuse entries
        /// created by earlier ones. Any failure while saving a department, supplier or item is
        /// logged and rethrown, which stops the rest of the batch.
        /// </summary>
        bool IZendeTra.SetItems(List<ChainItem> chainItems, string path, List<StoreAssortments> storeAssortments, bool ignoreExistingItems)
        {
            PCKassaAPI.PCKassaAPI kassa;
            try
            {
                // The client is built before chainItems is checked for null, so a bad path throws
                // even when there is nothing to import.
                kassa = new PCKassaAPI.PCKassaAPI(path, DbConnectionType.CLIENT);
            }
            catch (Exception ex)
            {
                errorLogger.LogError(ex);
                throw;
            }
            // A null list returns false, while an empty list skips the loop and returns true.
            if (chainItems == null) return false;

            List<Department> dList = kassa.GetDepartments();
            List<Supplier> sList = kassa.GetSuppliers();

            foreach (ChainItem chainItem in chainItems)
            {
                Item item = kassa.GetItemByItemNumber(chainItem.ItemNumber);
                // The existing item is looked up by ItemNumber before any other check. Its Id is
                // reused further down, so a save updates the existing item rather than creating a
                // duplicate.
                if (ignoreExistingItems && item != null) continue; 

                // Items from this import source are never overwritten once they exist, even when
                // ignoreExistingItems is false.
                if (chainItem.ImportSource != null)
                    if (chainItem.ImportSource == ImportSource.MEYPOSIFLEX && item != null)
                        continue;

                string depName = "";
                // A store department name is preferred whenever the store department and its name
                // list are present. Otherwise the first chain department name is used. If the
                // chosen list is empty, the error is logged and the item is skipped.
                if (chainItem.StoreDepartment == null || chainItem.StoreDepartment.StoreDepartmentNames == null)
                {
                    if (chainItem.ChainDepartment.ChainDepartmentNames.Any())
                        depName = chainItem.ChainDepartment.ChainDepartmentNames[0].Name.Trim();
                    else
                    {
                        errorLogger.LogError("ChainDepartmentNames does not contain any names");
                        continue;
                    }
                }
                else
                {
                    if (chainItem.StoreDepartment.StoreDepartmentNames.Any())
                        depName = chainItem.StoreDepartment.StoreDepartmentNames[0].Name.Trim();
                    else
                    {
                        errorLogger.LogError("StoreDepartmentNames does not contain any names");
                        continue;
                    }
                }

                // Vat turns a multiplier into a whole percent and is truncated toward zero. For
                // example, VatValue 1.25 gives (1.25 - 1) * 100 = 25, and 1.125 gives 12.5, stored
                // as 12. The first entry of ChainDepartmentVats is always used.
                Department dep = new Department
                {
                    IncomeAccount = chainItem.ChainDepartment.IncomeAccount ?? "",
                    Name = depName,
                    Vat =
                        (int)
                        ((chainItem.ChainDepartment.ChainDepartmentVats[0].Vat.VatValue -
                         new decimal(1)) *
                         new decimal(100)),
                    VatAccount = chainItem.ChainDepartment.Account ?? ""
                };

                try
                {
                    // Names are compared after trimming and lowercasing, so " Food " and "food"
                    // count as the same department. Archived departments do not count as a match
                    // here.
                    if (!dList.Any(
                        x => x.Name.Trim().ToLower() == dep.Name.Trim().ToLower() && !x.IsArchived))
                    {
                        // The department is added to dList before it is saved, so later items with
                        // the same name in this call match it instead of creating another
                        // department.
                        dList.Add(dep);
                        dep = kassa.SaveDepartment(dep);
                    }
                    else
                    {
                        // A department is taken from the name matches that are not archived. The
                        // fallback Find returns the first match by name, whether or not it is
                        // archived.
                        var deps = dList.FindAll(x => x.Name.Trim().ToLower() == dep.Name.Trim().ToLower());
                        bool found = false;
                        foreach (var d in deps)
                        {
                            if (!d.IsArchived)
                            {
                                dep = d;
                                found = true;
                            }
                        }
                        if (!found)
                        {
                            dep = dList.Find(x => x.Name.Trim().ToLower() == dep.Name.Trim().ToLower());
                        }
                    }
                }
                catch (Exception ex)
                {
                    errorLogger.LogError(ex);
                    throw;
                }

                // The supplier stays null when the chain item has none, and the POS item is then
                // saved without a supplier.
                Supplier s = null;
                if (chainItem.ChainSupplier != null)
                {
                    s = new Supplier
                    {
                        Address1 = chainItem.ChainSupplier.Address1 ?? "",
                        Address2 = chainItem.ChainSupplier.Address2 ?? "",
                        City = chainItem.ChainSupplier.City ?? "",
                        Contact = chainItem.ChainSupplier.Contact ?? "",
                        Currency = GetPcKassaCurrency((BRILEVIO.Enums.Currency)chainItem.ChainSupplier.Currency),
                        Email = chainItem.ChainSupplier.EMail ?? "",
                        Fax = chainItem.ChainSupplier.Fax ?? "",
                        Name = chainItem.ChainSupplier.Name ?? "",
                        Note = chainItem.ChainSupplier.Note ?? "",
                        Number = chainItem.ChainSupplier.Number.Trim(),
                        OrgNumber = chainItem.ChainSupplier.OrgNumber ?? "",
                        PostNumber = chainItem.ChainSupplier.PostNumber ?? "",
                        Telephone = chainItem.ChainSupplier.Telephone ?? ""
                    };
                    try
                    {
                        // Suppliers are matched on their trimmed, lowercased name only, so a
                        // supplier with the same name but another Number reuses the existing
                        // record.
                        if (!sList.Any(x => x.Name.Trim().ToLower() == s.Name.Trim().ToLower()))
                        {
                            sList.Add(s);
                            s = kassa.SaveSupplier(s);
                        }
                        else
                        {
                            // The existing supplier replaces the newly built one, so its stored
                            // fields are kept and the chain data for it is not written.
                            s = sList.Find(x => x.Name.Trim().ToLower() == s.Name.Trim().ToLower());
                        }
                    }
                    catch (Exception ex)
                    {
                        errorLogger.LogError(ex);
                        throw;
                    }
                }

                // Prices and descriptions come from the first entry of ChainItemPrices and
                // ChainItemDescriptions, so an empty collection throws outside the logging try
                // blocks. A null BuyPrice becomes 0, the stock amount is set to 0 and the stock
                // date to today.
                var i = new PCKassaAPI.Item
                {
                    AlternateBarcodes = chainItem.AlternateBarcodes != null ?
                        chainItem.AlternateBarcodes.Select(x => new PCKassaAPI.AlternateBarcode
                        {
                            Barcode = x.Barcode
                        }).ToList() : new List<PCKassaAPI.AlternateBarcode>(),

                    Barcode = chainItem.BarCode ?? "",
                    BuyPrice = chainItem.ChainItemPrices[0].BuyPrice ?? new decimal(0),
                    CatalogueNumber = chainItem.CatalogNumber ?? "",
                    Department = dep,
                    Description = chainItem.ChainItemDescriptions[0].Description,
                    DetailedDescription = "",
                    Extra1 = chainItem.Extra1 ?? "",
                    Extra2 = chainItem.Extra2 ?? "",
                    Extra3 = chainItem.Extra3 ?? "",
                    Extra4 = chainItem.Extra4 ?? "",
                    Extra5 = chainItem.Extra5 ?? "",
                    Extra6 = chainItem.Extra6 ?? "",
                    Extra7 = chainItem.Extra7 ?? "",
                    Extra8 = chainItem.Extra8 ?? "",
                    Extra9 = chainItem.Extra9 ?? "",
                    ItemNumber = chainItem.ItemNumber,
                    PercentDiscount = new decimal(0),
                    SellPrice = chainItem.ChainItemPrices[0].Sellprice,
                    StaffInfo = "",
                    StorageAmount = 0,
                    StorageDate = DateTime.Now.Date,
                    Supplier = s,
                    WebItem = false
                };
                // The unit text is matched case-insensitively, so "KG" and "kg" both map to
                // Unit.KG. A missing unit or unit type falls back to ST.
                if (chainItem.Unit != null && chainItem.Unit.Type != null)
                {
                    switch (chainItem.Unit.Type.ToLower())
                    {
                        case "st":
                            i.Unit = Unit.ST;
                            break;
                        case "kg":
                            i.Unit = Unit.KG;
                            break;
                        case "liter":
                            i.Unit = Unit.L;
                            break;
                        case "meter":
                            i.Unit = Unit.M;
                            break;
                        case "centimeter":
                            i.Unit = Unit.CM;
                            break;
                        case "cykel":
                            i.Unit = Unit.CYKEL;
                            break;
                        case "gram":
                            i.Unit = Unit.G;
                            break;
                        case "hektogram":
                            i.Unit = Unit.HG;
                            break;
                        case "xst":
                            i.Unit = Unit.XST;
                            break;
                        case "centiliter":
                            i.Unit = Unit.CL;
                            break;
                        case "deciliter":
                            i.Unit = Unit.DL;
                            break;
                        case "timme":
                            i.Unit = Unit.TIMME;
                            break;
                        case "m2":
                            i.Unit = Unit.M2;
                            break;
                        case "m3":
                            i.Unit = Unit.M3;
                            break;
                        case "vapen":
                            i.Unit = Unit.VAPEN;
                            break;
                        case "serienummer":
                            i.Unit = Unit.SERIENUMMER;
                            break;
                        // Any unit text not listed above, such as "pcs", also falls back to ST
                        // instead of failing.
                        default:
                            i.Unit = Unit.ST;
                            break;
                    }
                }
                else i.Unit = Unit.ST;


                try
                {
                    // Without store assortments, every item is saved. Alternate barcodes are saved
                    // after the item so that they use the item as it was just stored.
                    if (storeAssortments == null || !storeAssortments.Any())
                    {
                        if (item == null)
                        {
                            kassa.SaveItem(i);
                            kassa.SaveAlternateBarcodes(i);
                        }
                        else
                        {
                            // Copying the existing Id makes SaveItem update the stored item
                            // instead of inserting a second one with the same ItemNumber.
                            i.Id = item.Id;

                            kassa.SaveItem(i);
                            kassa.SaveAlternateBarcodes(i);
                        }
                        // The anti-theft insurance update runs only in the branch without
                        // assortments, and only when the unit is CYKEL and the supplier name,
                        // trimmed and lowercased, contains the given text.
                        if (i.Unit == Unit.CYKEL && chainItem.ChainSupplier != null && chainItem.ChainSupplier.Name != null && chainItem.ChainSupplier.Name.ToLower().Trim().Contains("cycleurope sverige ab"))
                        {
                            errorLogger.LogInfo("Unit: Cykel. Supplier: Cycleurope Sverige Ab. Update Anti Theft Insurance");
                            ((IZendeTra)this).UpdateAntiTheftInsurance(i);
                        }
                    }
                    else
                    {
                        // This is a substring test on the assortment code. Extra1 "A1" matches a
                        // code "A12" as well as "A1". Extra1 is never null here because of the ??
                        // "" above. An empty Extra1 always passes, so items with no assortment tag
                        // are always saved.
                        if (storeAssortments.Any(x => x.Assortment.AssortmentCode.Contains(i.Extra1)) || string.IsNullOrEmpty(i.Extra1))
                        {
                            if (item == null)
                            {
                                kassa.SaveItem(i);
                                kassa.SaveAlternateBarcodes(i);
                            }
                            else
                            {
                                i.Id = item.Id;

                                kassa.SaveItem(i);
                                kassa.SaveAlternateBarcodes(i);
                            }
                        }
                        else
                        {
                            // An item that fits none of the store's assortments is removed from
                            // the POS. It is looked up again by ItemNumber, and a
                            // PCKassaAPIException from the lookup or the delete is ignored so the
                            // loop goes on to the next item.
                            try
                            {
                                kassa.DeleteItem(kassa.GetItemByItemNumber(i.ItemNumber));
                            }
                            catch (PCKassaAPIException)
                            {
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    errorLogger.LogError(ex);
                    throw;
                }
            }
            return true;
        }

        /// <summary>
        /// This overload takes no path or assortments, does no work and always reports success.
        /// </summary>
        bool IZendeTra.SetItems(List<ChainItem> chainItems)
        {
            return true;
        }

        /// <summary>
        /// Failing to build the client is logged and rethrown. Every later exception is swallowed
        /// and reported as false.
        /// </summary>
        bool IZendeTra.DeleteItem(ChainItem chainItem, string path)
        {
            PCKassaAPI.PCKassaAPI kassa;
            try
            {
                kassa = new PCKassaAPI.PCKassaAPI(path, DbConnectionType.CLIENT);
            }
            catch (Exception ex)
            {
                errorLogger.LogError("Could not create PCKassaAPI for DeleteItem(item)", ex);
                throw;
            }

            // A null chainItem returns false. An item number with no match in the POS still
            // returns true, because there is nothing to delete.
            try
            {
                if (chainItem != null)
                {
                    Item item = kassa.GetItemByItemNumber(chainItem.ItemNumber);
                    if (item!=null)
                    {
                        kassa.DeleteItem(item);
                    }
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Ids are collected from varuforsalj and varuaterkop rows whose forsnr is greater than
        /// recieptNumber, so the receipt with exactly that number is excluded. The items are then
        /// loaded in pages.
        /// </summary>
        List<StoreItem> IZendeTra.GetItemsOnLatestReciepts(Store store, int recieptNumber)
        {
            SqlCommand cmd = null;
            SqlDataReader reader = null;
            List<int> itemIds = new List<int>();
            var itemsOnReceipts = new List<StoreItem>();

            try
            {
                using (SqlConnection connection = CreateConnection())
                {
                    // A Varukod value that does not parse as an int is skipped, so rows with
                    // non-numeric codes never reach GetItems.
                    string sqlquery = "Select distinct Varukod from varuforsalj where varuforsalj.forsnr > @recieptnumber";
                    cmd = new SqlCommand(sqlquery, connection);
                    SqlParameter selectProduktIDParams = new SqlParameter("recieptnumber", SqlDbType.Int) { Value = recieptNumber };
                    cmd.Parameters.Add(selectProduktIDParams);
                    // The first reader is closed before the second query runs on the same
                    // connection. The finally block closes the last reader and disposes only the
                    // last command.
                    reader = cmd.ExecuteReader();
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            int itemId;
                            if (Int32.TryParse(Convert.ToString(reader["Varukod"]), out itemId))
                            {
                                itemIds.Add(itemId);
                            }
                        }
                    }
                    reader.Close();
                    // Ids from this second table are appended to the same list. An id can
                    // therefore appear twice, once from each table.
                    sqlquery = "Select distinct Varukod from varuaterkop where varuaterkop.forsnr > @recieptnumber";
                    cmd = new SqlCommand(sqlquery, connection);
                    selectProduktIDParams = new SqlParameter("recieptnumber", SqlDbType.Int) { Value = recieptNumber };
                    cmd.Parameters.Add(selectProduktIDParams);
                    reader = cmd.ExecuteReader();
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            int itemId;
                            if (Int32.TryParse(Convert.ToString(reader["Varukod"]), out itemId))
                            {
                                itemIds.Add(itemId);
                            }
                        }
                    }
                }

                // The using block has already closed the connection, so the GetItems calls run
                // after all ids have been read.
                if (itemIds.Any())
                {
                    int page = 1;
                    // Distinct removes ids that appeared in both tables. Page is then called with
                    // page numbers 1, 2, 3 and so on and a size of 100, and the loop ends at the
                    // first empty page.
                    var distinctItems = itemIds.Distinct().ToList();
                    var idList = distinctItems.Page(page, 100).ToList();
                    while (idList.Any())
                    {
                        itemsOnReceipts.AddRange(((IZendeTra)this).GetItems(store, idList));
                        page++;
                        idList = distinctItems.Page(page, 100).ToList();
                    }
                }
                return itemsOnReceipts;
            }
            catch (Exception ex)
            {
                errorLogger.LogError(ex);
                throw;
            }
            finally
            {
                if (reader != null) reader.Close();
                if (cmd != null) cmd.Dispose();
            }
        }

        /// <summary>
        /// Invoice rows are read only from invoices numbered above invoiceNumber whose Status is
        /// 'OB' or 'KF', whose Utskriven and Fakturerad are both 'J', and whose Nr is not null.
        /// </summary>
        List<StoreItem> IZendeTra.GetItemsOnLatestInvoices(Store store, int invoiceNumber)
        {
            SqlCommand cmd = null;
            SqlDataReader reader = null;
            List<int> itemIds = new List<int>();
            var itemsOnInvoices = new List<StoreItem>();

            try
            {
                using (SqlConnection connection = CreateConnection())
                {
                    // DISTINCT in this single query already makes each Varukod unique, so the ids
                    // are paged without a Distinct step.
                    cmd = new SqlCommand(@"SELECT DISTINCT fr.Varukod 
                            FROM Faktura f
                            INNER JOIN FakturaRader fr ON f.LopNr = fr.LopNrFaktura
                            WHERE f.Nr > @invoiceNumber
                                AND f.Status IN ('OB', 'KF') 
                                AND f.Utskriven = 'J' 
                                AND f.Fakturerad = 'J' 
                                AND f.Nr IS NOT NULL", connection);
                    SqlParameter selectProduktIDParams = new SqlParameter("invoiceNumber", SqlDbType.Int) { Value = invoiceNumber };
                    cmd.Parameters.Add(selectProduktIDParams);
                    reader = cmd.ExecuteReader();
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            int itemId;
                            if (Int32.TryParse(Convert.ToString(reader["Varukod"]), out itemId))
                            {
                                itemIds.Add(itemId);
                            }
                        }
                    }
                }

                // The item pages are requested after the using block has disposed the connection.
                // An exception from any page is logged and rethrown, and items gathered so far are
                // lost.
                if (itemIds.Any())
                {
                    int page = 1;
                    var idList = itemIds.Page(page, 100).ToList();
                    while (idList.Any())
                    {
                        itemsOnInvoices.AddRange(((IZendeTra)this).GetItems(store, idList));
                        page++;
                        idList = itemIds.Page(page, 100).ToList();
                    }
                }
                return itemsOnInvoices;
            }
            catch (Exception ex)
            {
                errorLogger.LogError(ex);
                throw;
            }
            finally
            {
                if (reader != null) reader.Close();
                if (cmd != null) cmd.Dispose();
            }
        }

        /// <summary>
        /// Only ids are returned; GetItems is never called. The store is used only to require a
        /// default storage spot in its region, and without one the method throws before any query
        /// runs.
        /// </summary>
        List<int> IZendeTra.GetLatestChangedItemIds(DateTime fromDate, Store store)
        {
            SqlCommand cmd = null;
            SqlDataReader reader = null;
            List<int> itemIds = new List<int>();
            // If the region has more than one default spot, FirstOrDefault takes the first.
            StorageSpot spot =
            store.Region.StorageSpots.Where(sp => sp.IsDefault).FirstOrDefault();
            if (spot == null)
            {
                string error = string.Format("GetItems(Store) | No Standard Storage Spot found");
                errorLogger.LogError(error);
                throw new Exception(error);
            }
            try
            {
                using (SqlConnection connection = CreateConnection())
                {
                    // datum_andrad is compared with >=, so changes stamped exactly at fromDate are
                    // included.
                    cmd = new SqlCommand(@"SELECT distinct varukod FROM dbo.konfektyr_andrad where konfektyr_andrad.datum_andrad >= @fromdate", connection);
                    SqlParameter selectProduktIDParams = new SqlParameter("fromdate", SqlDbType.DateTime) { Value = fromDate };
                    cmd.Parameters.Add(selectProduktIDParams);
                    reader = cmd.ExecuteReader();
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            int itemId;
                            if (Int32.TryParse(Convert.ToString(reader["Varukod"]), out itemId))
                            {
                                itemIds.Add(itemId);
                            }
                        }
                    }
                    // The return happens inside the using block. The finally block still runs
                    // afterwards and closes the reader and disposes the command.
                    return itemIds;
                }
            }
            catch (Exception ex)
            {
                errorLogger.LogError(ex);
                throw;
            }
            finally
            {
                if (reader != null) reader.Close();
                if (cmd != null) cmd.Dispose();
            }
        }

        /// <summary>
        /// This method runs the same change query as GetLatestChangedItemIds and then loads the
        /// items in pages. The connection is not wrapped in using. It is disposed in the finally
        /// block, so it stays open during the GetItems calls.
        /// </summary>
        List<StoreItem> IZendeTra.GetLatestChangedItems(DateTime fromDate, Store store)
        {
            SqlConnection connection = null;
            SqlCommand cmd = null;
            SqlDataReader reader = null;
            List<int> itemIds = new List<int>();
            var changedItems = new List<StoreItem>();
            StorageSpot spot =
            store.Region.StorageSpots.Where(sp => sp.IsDefault).FirstOrDefault();
            if (spot == null)
            {
                string error = string.Format("GetItems(Store) | No Standard Storage Spot found");
                errorLogger.LogError(error);
                throw new Exception(error);
            }
            try
            {
                connection = CreateConnection();
                cmd = new SqlCommand(@"SELECT distinct varukod FROM dbo.konfektyr_andrad where konfektyr_andrad.datum_andrad >= @fromdate", connection);
                SqlParameter selectProduktIDParams = new SqlParameter("fromdate", SqlDbType.DateTime) { Value = fromDate };
                cmd.Parameters.Add(selectProduktIDParams);
                // The reader stays open until the finally block, after all the GetItems pages have
                // been loaded.
                reader = cmd.ExecuteReader();
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        int itemId;
                        if (Int32.TryParse(Convert.ToString(reader["Varukod"]), out itemId))
                        {
                            itemIds.Add(itemId);
                        }
                    }
                }


                // A failing page is logged and rethrown here, unlike GetLatestStockHistoryItems,
                // so one bad page fails the whole call.
                if (itemIds.Any())
                {
                    int page = 1;
                    var idList = itemIds.Page(page, 100).ToList();
                    while (idList.Any())
                    {
                        changedItems.AddRange(((IZendeTra)this).GetItems(store, idList));
                        page++;
                        idList = itemIds.Page(page, 100).ToList();
                    }
                }
                return changedItems;

            }
            catch (Exception ex)
            {
                errorLogger.LogError(ex);
                throw;
            }
            finally
            {
                if (reader != null) reader.Close();
                if (cmd != null) cmd.Dispose();
                if (connection != null) connection.Dispose();
            }
        }

        /// <summary>
        /// Returns the distinct ids from lagerhistorik rows dated on or after fromDate, with the
        /// same default storage spot check as the other change queries.
        /// </summary>
        List<int> IZendeTra.GetLatestStockHistoryItemIds(DateTime fromDate, Store store)
        {
            SqlConnection connection = null;
            SqlCommand cmd = null;
            SqlDataReader reader = null;
            List<int> itemIds = new List<int>();
            StorageSpot spot =
            store.Region.StorageSpots.Where(sp => sp.IsDefault).FirstOrDefault();
            if (spot == null)
            {
                string error = string.Format("GetItems(Store) | No Standard Storage Spot found");
                errorLogger.LogError(error);
                throw new Exception(error);
            }
            try
            {
                connection = CreateConnection();
                cmd = new SqlCommand(@"SELECT DISTINCT VaruKod FROM lagerhistorik WHERE Datum >= @fromdate", connection);
                SqlParameter selectProduktIDParams = new SqlParameter("fromdate", SqlDbType.DateTime) { Value = fromDate };
                cmd.Parameters.Add(selectProduktIDParams);
                reader = cmd.ExecuteReader();
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        int itemId;
                        // The query selects VaruKod but the column is read as "Varukod". The
                        // SqlDataReader indexer falls back to a case-insensitive name lookup, so
                        // the column is still found.
                        if (Int32.TryParse(Convert.ToString(reader["Varukod"]), out itemId))
                        {
                            itemIds.Add(itemId);
                        }
                    }
                }
                return itemIds;
            }
            catch (Exception ex)
            {
                errorLogger.LogError(ex);
                throw;
            }
            finally
            {
                if (reader != null) reader.Close();
                if (cmd != null) cmd.Dispose();
                if (connection != null) connection.Dispose();
            }
        }

        /// <summary>
        /// Works like GetLatestChangedItems but reads lagerhistorik instead. It also tolerates
        /// failures on individual pages.
        /// </summary>
        List<StoreItem> IZendeTra.GetLatestStockHistoryItems(DateTime fromDate, Store store)
        {
            SqlConnection connection = null;
            SqlCommand cmd = null;
            SqlDataReader reader = null;
            List<int> itemIds = new List<int>();
            var changedItems = new List<StoreItem>();
            StorageSpot spot =
            store.Region.StorageSpots.Where(sp => sp.IsDefault).FirstOrDefault();
            if (spot == null)
            {
                string error = string.Format("GetItems(Store) | No Standard Storage Spot found");
                errorLogger.LogError(error);
                throw new Exception(error);
            }
            try
            {
                connection = CreateConnection();
                cmd = new SqlCommand(@"SELECT DISTINCT VaruKod FROM lagerhistorik WHERE Datum >= @fromdate", connection);
                SqlParameter selectProduktIDParams = new SqlParameter("fromdate", SqlDbType.DateTime) { Value = fromDate };
                cmd.Parameters.Add(selectProduktIDParams);
                reader = cmd.ExecuteReader();
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        int itemId;
                        if (Int32.TryParse(Convert.ToString(reader["Varukod"]), out itemId))
                        {
                            itemIds.Add(itemId);
                        }
                    }
                }


                if (itemIds.Any())
                {
                    int page = 1;
                    var idList = itemIds.Page(page, 100).ToList();
                    while (idList.Any())
                    {
                        // An exception from one page is logged and swallowed, and the loop moves
                        // on to the next page. The result may therefore be missing the items of
                        // failed pages without the caller being told.
                        try
                        {
                            changedItems.AddRange(((IZendeTra)this).GetItems(store, idList));
                        }
                        catch (Exception ex2)
                        {
                            errorLogger.LogError("GetLatestStockHistoryItems-GetItems", ex2);
                        }
                        page++;
                        idList = itemIds.Page(page, 100).ToList();
                    }
                }
                return changedItems;

            }
            catch (Exception ex)
            {
                errorLogger.LogError(ex);
                throw;
            }
            finally
            {
                if (reader != null) reader.Close();
                if (cmd != null) cmd.Dispose();
                if (connection != null) connection.Dispose();
            }
        }
    }
}
