/*
 * Reads and writes PC Kassa store data on SQL Server: item lists for a receipt, an invoice or the
 * konfektyr table, departments from VarGrupp, suppliers from Levreg, and discount groups in
 * rabattgrupp and rabattgruppchild. The item methods only collect integer Varukod values and pass
 * them to the GetItems(store, ids) overload, which builds the StoreItem objects. Department and
 * supplier rows become BRILEVIO models, with names and VAT tagged by the store's country id.
 * Departments are created through PCKassaAPI. Discount-group writes run in one SqlTransaction per
 * call and take new row numbers from the GetLatestLopNr/UpdateLopNr counters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using PCKassaAPI;
using ZendeTra.HelpClasses;
using BRILEVIO.Models;
using Supplier = BRILEVIO.Models.Supplier;
using Unit = BRILEVIO.Models.Unit;

namespace ZendeTra
{
    /// <summary>
    ///     Handles the operational logic for basic PC Kassa data operations. Implements IZendeTra.
    /// </summary>
    public sealed partial class ZendeTra : IZendeTra
    {
        /// <summary>
        /// Collects the distinct Varukod values for forsnr = recieptNumber from varuforsalj, then
        /// from varuaterkop. Each set goes through GetItems(store, ids), and the two results are
        /// concatenated. An item present in both tables therefore appears once in each part of the
        /// list. SqlException is logged and rethrown; other exceptions pass through unlogged.
        /// </summary>
        List<StoreItem> IZendeTra.GetItemsOnReciept(Store store, int recieptNumber)
        {
            List<StoreItem> result;
            string cmdText = "Select distinct Varukod from varuforsalj where varuforsalj.forsnr = @recieptnumber";
            try
            {
                using (SqlConnection conn = CreateConnection())
                {
                    //Hämta artiklar från Sålda artiklar
                    SqlCommand command = new SqlCommand(cmdText, conn);
                    // The parameter name has no @ prefix; SqlClient still binds it to
                    // @recieptnumber in the command text.
                    SqlParameter parameter = new SqlParameter("recieptnumber", SqlDbType.Int) { Value = recieptNumber };
                    command.Parameters.Add(parameter);

                    List<int> ids = new List<int>();
                    SqlDataReader rd = command.ExecuteReader();
                    if (rd.HasRows)
                    {
                        while (rd.Read())
                        {
                            int id;
                            // Going through Convert.ToString and TryParse accepts numeric and text
                            // columns alike. A NULL (read as an empty string) or a value like
                            // "12A" is skipped without error.
                            if (int.TryParse(Convert.ToString(rd["Varukod"]), out id))
                            {
                                ids.Add(id);
                            }
                        }
                    }
                    // The reader is closed before the next command runs on this connection. Unless
                    // multiple active result sets are enabled, a SqlConnection allows only one
                    // open reader at a time.
                    rd.Close();

                    // This call also runs when no varuforsalj rows matched, passing an empty list.
                    // The returned list is extended below with the varuaterkop items.
                    List<StoreItem> items = ((IZendeTra)this).GetItems(store, ids);

                    //Hämta artiklar på Återköpet
                    cmdText = "Select distinct Varukod from varuaterkop where varuaterkop.forsnr = @recieptnumber";
                    command = new SqlCommand(cmdText, conn);
                    parameter = new SqlParameter("recieptnumber", SqlDbType.Int) { Value = recieptNumber };
                    command.Parameters.Add(parameter);

                    rd = command.ExecuteReader();
                    if (rd.HasRows)
                    {
                        // A fresh list is needed here; reusing ids would mix the already resolved
                        // varuforsalj codes into the second lookup.
                        ids = new List<int>();
                        while (rd.Read())
                        {
                            int id;
                            if (int.TryParse(Convert.ToString(rd["Varukod"]), out id))
                            {
                                ids.Add(id);
                            }
                        }
                    }
                    else
                    {
                        // Null, rather than an empty list, is the marker that skips the second
                        // GetItems call below.
                        ids = null;
                    }
                    rd.Close();
                    command.Dispose();

                    if (ids != null)
                    {
                        items.AddRange(((IZendeTra)this).GetItems(store, ids));
                    }

                    result = items;
                }
            }
            catch (SqlException ex)
            {
                errorLogger.LogError(ex);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Resolves the items on one invoice. It reads the distinct Varukod of the FakturaRader
        /// rows joined to the Faktura row with Nr = invoiceNumber, Status OB or KF, and both
        /// Utskriven and Fakturerad set to 'J'. If no invoice qualifies, an empty id list is still
        /// passed to GetItems(store, ids).
        /// </summary>
        List<StoreItem> IZendeTra.GetItemsOnInvoice(Store store, int invoiceNumber)
        {
            SqlConnection connection = CreateConnection();
            SqlCommand command = new SqlCommand(@"SELECT DISTINCT fr.Varukod 
                                FROM Faktura f
                                INNER JOIN FakturaRader fr ON f.LopNr = fr.LopNrFaktura
                                WHERE f.Nr = @invoiceNumber
                                    AND f.Status IN ('OB', 'KF')
                                    AND f.Utskriven = 'J' 
                                    AND f.Fakturerad = 'J' 
                                    AND f.Nr IS NOT NULL", connection);
            SqlParameter parameter = new SqlParameter("invoiceNumber", SqlDbType.Int) { Value = invoiceNumber };
            command.Parameters.Add(parameter);

            try
            {
                List<int> ids = new List<int>();
                SqlDataReader rd = command.ExecuteReader();
                if (rd.HasRows)
                {
                    while (rd.Read())
                    {
                        int id;
                        if (int.TryParse(Convert.ToString(rd["Varukod"]), out id))
                        {
                            ids.Add(id);
                        }
                    }
                }
                // Reader, command and connection are released before the GetItems call, so the
                // follow-up lookup does not run while this connection is held.
                rd.Close();
                command.Dispose();
                connection.Dispose();

                return ((IZendeTra)this).GetItems(store, ids);
            }
            catch (SqlException ex)
            {
                errorLogger.LogError(ex);
                throw;
            }
        }

        /// <summary>
        /// Loads every item whose code appears in dbo.konfektyr, passing the ids to GetItems(store,
        /// ids) in batches of 100. The store's region must have a storage spot flagged IsDefault;
        /// otherwise the method logs and throws before touching the database. Any exception inside
        /// the try, not only SqlException, is logged and rethrown. The finally block then closes
        /// the reader, command and connection in that order.
        /// </summary>
        List<StoreItem> IZendeTra.GetItems(Store store)
        {
            SqlConnection connection = null;
            SqlCommand command = null;
            SqlDataReader reader = null;

            var ids = new List<int>();
            var list = new List<StoreItem>();

            //Hämta standardhyllan
            StorageSpot storageSpot = store.Region.StorageSpots.Where(sp => sp.IsDefault).FirstOrDefault();
            // When several spots are flagged IsDefault, FirstOrDefault takes the first; only a
            // region with none reaches this branch.
            if (storageSpot == null)
            {
                string message = string.Format("GetItems(Store) | No Standard Storage Spot found");
                errorLogger.LogError(message);
                // This exception is thrown before the try, so it is logged once here and not a
                // second time by the catch below.
                throw new Exception(message);
            }

            try
            {
                connection = CreateConnection();
                command = new SqlCommand("SELECT distinct varukod FROM dbo.konfektyr", connection);
                reader = command.ExecuteReader();

                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        int id;
                        if (int.TryParse(Convert.ToString(reader["Varukod"]), out id))
                        {
                            ids.Add(id);
                        }
                    }
                }

                // The loop requests pages 1, 2, 3 and so on, and stops at the first empty batch.
                // Page must therefore return an empty sequence once the page number passes the end
                // of ids, or the loop never ends.
                const int pageSize = 100;
                // An empty konfektyr table yields an empty list without any call to GetItems.
                if (ids.Any())
                {
                    int page = 1;
                    var batch = ids.Page(page, pageSize).ToList();
                    while (batch.Any())
                    {
                        list.AddRange(((IZendeTra)this).GetItems(store, batch));
                        page++;
                        batch = ids.Page(page, pageSize).ToList();
                    }
                }

                return list;
            }
            catch (Exception ex)
            {
                errorLogger.LogError(ex);
                throw;
            }
            finally
            {
                if (reader != null) reader.Close();
                if (command != null) command.Dispose();
                if (connection != null) connection.Dispose();
            }
        }

        /// <summary>
        /// Maps a unit text to a new Unit by exact, case-sensitive match. "Kg" gives Id 2 "Kg" and
        /// "L" gives Id 3 "Liter". "", "St", "X St" and every other value give Id 1 "St"; that
        /// includes "kg" and null, since a null string matches no case label and falls to default.
        /// </summary>
        private Unit CheckUnit(string unit)
        {
            Unit returnUnit;
            switch (unit)
            {
                case "":
                    returnUnit = new Unit
                    {
                        Id = 1,
                        Type = "St"
                    };
                    break;
                case "St":
                    returnUnit = new Unit
                    {
                        Id = 1,
                        Type = "St"
                    };
                    break;
                case "X St":
                    returnUnit = new Unit
                    {
                        Id = 1,
                        Type = "St"
                    };
                    break;
                case "Kg":
                    returnUnit = new Unit
                    {
                        Id = 2,
                        Type = "Kg"
                    };
                    break;
                case "L":
                    returnUnit = new Unit
                    {
                        Id = 3,
                        Type = "Liter"
                    };
                    break;
                default:
                    returnUnit = new Unit
                    {
                        Id = 1,
                        Type = "St"
                    };
                    break;
            }
            return returnUnit;
        }

        /// <summary>
        /// Reads the VarGrupp row with the given GruppId and maps it to a StoreDepartment with one
        /// name and one VAT entry, both tagged with the store's country id. The query excludes
        /// GruppId -1, so asking for -1 returns null just like an unknown id. Here Account comes
        /// from Konto and SalesAccount from FKonto, and the account texts are not trimmed.
        /// Exceptions from the query or from Convert propagate unlogged.
        /// </summary>
        StoreDepartment IZendeTra.GetDepartment(int departmentId, Store store)
        {
            StoreDepartment storeDepartment;
            SqlConnection connection = CreateConnection();
            SqlCommand command = new SqlCommand("Select * from VarGrupp where GruppId = @gruppid AND GruppId != -1", connection);
            SqlParameter parameter = new SqlParameter("gruppid", SqlDbType.Int) { Value = departmentId };
            command.Parameters.Add(parameter);
            SqlDataReader rd = command.ExecuteReader();
            // If several rows matched, each pass overwrites the same object, so the last row's
            // values and a fresh single-entry name and VAT list are returned.
            if (rd.HasRows)
            {
                storeDepartment = new StoreDepartment();
                while (rd.Read())
                {
                    storeDepartment.Account = Convert.ToString(rd["Konto"]);
                    // StoreId is replaced by store.Id a few lines below, so the returned
                    // department carries store.Id.
                    storeDepartment.StoreId = -1;
                    storeDepartment.GroupId = Convert.ToInt32(rd["GruppId"]);
                    storeDepartment.IncomeAccount = Convert.ToString(rd["IKonto"]);
                    // Any non-zero forsaljning means true. A NULL makes Convert.ToInt32 throw
                    // InvalidCastException.
                    storeDepartment.Sales = Convert.ToInt32(rd["forsaljning"]) != 0;
                    storeDepartment.SalesAccount = Convert.ToString(rd["FKonto"]);
                    storeDepartment.SpcsAccount = Convert.ToString(rd["SPCSKonto"]);
                    storeDepartment.StoreDepartmentNames = new List<StoreDepartmentName>();
                    // A NULL Text becomes an empty name; any other text is trimmed.
                    storeDepartment.StoreDepartmentNames.Add(new StoreDepartmentName
                    {
                        Id = -1,
                        LandId = store.Region.Country.Id,
                        Name = rd["Text"] == DBNull.Value ? "" : Convert.ToString(rd["Text"]).Trim()
                    });
                    storeDepartment.StoreDepartmentVats = new List<StoreDepartmentVat>();
                    storeDepartment.StoreId = store.Id;
                    // Both the link and its Vat use Id -1. A NULL Moms reaches GetVat as an empty
                    // string, because Convert.ToString maps DBNull to "".
                    var storeDepartmentVat = new StoreDepartmentVat
                    {
                        Id = -1
                    };

                    //Moms kan vara null
                    storeDepartmentVat.Vat = new Vat
                    {
                        Id = -1,
                        LandId = store.Region.Country.Id,
                        VatValue = GetVat(Convert.ToString(rd["Moms"]))
                    };

                    storeDepartment.StoreDepartmentVats.Add(storeDepartmentVat);
                    // Vmb is false only for an exact ordinal match with "N". "n", "N " or a NULL
                    // column (read as "") all give true.
                    storeDepartment.Vmb = !(string.CompareOrdinal(Convert.ToString(rd["VMB"]), "N") == 0);
                }
            }
            else
            {
                storeDepartment = null;
            }
            rd.Close();
            connection.Close();
            return storeDepartment;
        }

        /// <summary>
        /// Maps every VarGrupp row, including any GruppId -1 row, the same way as
        /// GetDepartment(int, Store), except that Account comes from FKonto, SalesAccount from
        /// Konto and all texts are trimmed. Returns null rather than an empty list when the table
        /// has no rows, so callers must check for null. Exceptions propagate unlogged.
        /// </summary>
        List<StoreDepartment> IZendeTra.GetDepartments(Store store)
        {
            List<StoreDepartment> items;
            SqlConnection connection = CreateConnection();
            SqlCommand command = new SqlCommand("Select * from VarGrupp", connection);
            SqlDataReader rd = command.ExecuteReader();
            if (rd.HasRows)
            {
                items = new List<StoreDepartment>();
                while (rd.Read())
                {
                    StoreDepartment storeDepartment = new StoreDepartment();
                    storeDepartment.Account = Convert.ToString(rd["FKonto"]).Trim();
                    storeDepartment.StoreId = -1;
                    storeDepartment.GroupId = Convert.ToInt32(rd["GruppId"]);
                    storeDepartment.IncomeAccount = Convert.ToString(rd["IKonto"]).Trim();
                    storeDepartment.Sales = Convert.ToInt32(rd["forsaljning"]) != 0;
                    storeDepartment.SalesAccount = Convert.ToString(rd["Konto"]).Trim();
                    storeDepartment.SpcsAccount = Convert.ToString(rd["SPCSKonto"]).Trim();
                    storeDepartment.StoreDepartmentNames = new List<StoreDepartmentName>();
                    storeDepartment.StoreDepartmentNames.Add(new StoreDepartmentName
                    {
                        Id = -1,
                        LandId = store.Region.Country.Id,
                        Name = Convert.ToString(rd["Text"]).Trim()
                    });
                    storeDepartment.StoreDepartmentVats = new List<StoreDepartmentVat>();
                    storeDepartment.StoreId = store.Id;
                    var storeDepartmentVat = new StoreDepartmentVat
                    {
                        Id = -1
                    };

                    storeDepartmentVat.Vat = new Vat
                    {
                        Id = -1,
                        LandId = store.Region.Country.Id,
                        VatValue = GetVat(Convert.ToString(rd["moms"]))
                    };
                    storeDepartment.StoreDepartmentVats.Add(storeDepartmentVat);
                    // Same rule as in GetDepartment: only an exact "N" turns Vmb off.
                    if (string.CompareOrdinal(Convert.ToString(rd["VMB"]), "N") == 0)
                    {
                        storeDepartment.Vmb = false;
                    }
                    else
                    {
                        storeDepartment.Vmb = true;
                    }
                    items.Add(storeDepartment);
                }
            }
            else
            {
                items = null;
            }
            rd.Close();
            connection.Close();
            return items;
        }

        /// <summary>
        /// Creates a department in the PC Kassa installation at path through PCKassaAPI, unless one
        /// with the same trimmed name already exists. Returns true when SaveDepartment ran. Returns
        /// false when the name was found, and then nothing is changed. Only the first entries of
        /// ChainDepartmentNames and ChainDepartmentVats are read, so empty collections make the
        /// indexer throw. A failing constructor or save is logged and rethrown.
        /// </summary>
        bool IZendeTra.SetDepartment(ChainDepartment department, string path)
        {
            PCKassaAPI.PCKassaAPI pcKassaApi;
            try
            {
                pcKassaApi = new PCKassaAPI.PCKassaAPI(path);
            }
            catch (Exception ex)
            {
                errorLogger.LogError(ex);
                throw;
            }

            // VatValue is treated as a factor and Vat as a whole percent: 1.25 gives (1.25 - 1) *
            // 100 = 25, and the int cast truncates any fraction toward zero. Null or empty
            // accounts are sent as empty strings.
            Department pcKassaDepartment = new Department
            {
                IncomeAccount = string.IsNullOrEmpty(department.IncomeAccount) ? "" : department.IncomeAccount,
                Name = department.ChainDepartmentNames[0].Name.Trim(),
                Vat = (int)((department.ChainDepartmentVats[0].Vat.VatValue - 1) * 100),
                VatAccount = string.IsNullOrEmpty(department.Account) ? "" : department.Account
            };

            // The lookup uses the same trimmed name that would be saved, so a name with extra
            // spaces still matches its existing department.
            Department existingDepartment = pcKassaApi.GetDepartmentByName(pcKassaDepartment.Name);
            if (existingDepartment == null)
            {
                try
                {
                    pcKassaApi.SaveDepartment(pcKassaDepartment);
                }
                catch (Exception ex)
                {
                    errorLogger.LogError(ex);
                    throw;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the departments whose GruppID has a vargrupp_andrad row with datum_andrad at or
        /// after latestUpdate, mapped as in GetDepartments. The WHERE tests a column of the
        /// outer-joined table, so groups without a change row are dropped. A group with several
        /// qualifying change rows is returned once per row. No match gives an empty list, unlike
        /// GetDepartments. SqlException is logged and rethrown.
        /// </summary>
        List<StoreDepartment> IZendeTra.GetLatestChangedDepartments(DateTime latestUpdate, Store store)
        {
            List<StoreDepartment> storeDepartments;
            SqlDataReader rd = null;
            try
            {
                using (SqlConnection connection = CreateConnection())
                {
                    SqlCommand command = new SqlCommand("select * from vargrupp v left outer join vargrupp_andrad va on v.GruppID = va.GruppID where va.datum_andrad >= @senasteUppdatering", connection);
                    SqlParameter parameter = new SqlParameter("senasteUppdatering", SqlDbType.DateTime) { Value = latestUpdate };
                    command.Parameters.Add(parameter);
                    rd = command.ExecuteReader();
                    storeDepartments = new List<StoreDepartment>();
                    while (rd.Read())
                    {
                        StoreDepartment storeDepartment = new StoreDepartment
                        {
                            Account = Convert.ToString(rd["FKonto"]).Trim(),
                            StoreId = -1,
                            GroupId = Convert.ToInt32(rd["GruppId"]),
                            IncomeAccount = Convert.ToString(rd["IKonto"]).Trim(),
                            Sales = Convert.ToInt32(rd["forsaljning"]) != 0,
                            SalesAccount = Convert.ToString(rd["Konto"]).Trim(),
                            SpcsAccount = Convert.ToString(rd["SPCSKonto"]).Trim(),
                            StoreDepartmentNames = new List<StoreDepartmentName>()
                        };
                        storeDepartment.StoreDepartmentNames.Add(new StoreDepartmentName
                        {
                            Id = -1,
                            LandId = store.Region.Country.Id,
                            Name = Convert.ToString(rd["Text"]).Trim()
                        });
                        storeDepartment.StoreDepartmentVats = new List<StoreDepartmentVat>();
                        storeDepartment.StoreId = store.Id;
                        var storeDepartmentVat = new StoreDepartmentVat
                        {
                            Id = -1
                        };
                        var vat = new Vat
                        {
                            Id = -1,
                            LandId = store.Region.Country.Id,
                            VatValue = GetVat(Convert.ToString(rd["moms"]))
                        };
                        storeDepartmentVat.Vat = vat;
                        storeDepartment.StoreDepartmentVats.Add(storeDepartmentVat);
                        if (string.CompareOrdinal(Convert.ToString(rd["VMB"]), "N") == 0)
                        {
                            storeDepartment.Vmb = false;
                        }
                        else
                        {
                            storeDepartment.Vmb = true;
                        }
                        storeDepartments.Add(storeDepartment);
                    }
                }
            }
            catch (SqlException ex)
            {
                errorLogger.LogError(ex);
                throw;
            }
            finally
            {
                if (rd != null)
                {
                    rd.Close();
                }
            }
            return storeDepartments;
        }

        /// <summary>
        /// Finds a department by exact Text and returns it through GetDepartment(int, Store), using
        /// the first matching row's gruppid. Returns null when no row matches. It also returns null
        /// when the match has gruppid -1, because the int overload excludes that id. The int
        /// overload opens its own connection while this connection and its reader are still open.
        /// </summary>
        private StoreDepartment GetDepartment(Store store, string departmentName)
        {
            using (SqlConnection connection = CreateConnection())
            {
                string query = @"select gruppid
                              from vargrupp
                              where text = @text";
                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    command.Parameters.AddWithValue("text", departmentName);
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // Returning inside the loop ends after the first row; the using
                                // blocks still dispose the reader, command and connection.
                                return ((IZendeTra)this).GetDepartment(Convert.ToInt32(reader["gruppid"]), store);
                            }
                        }
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the Levreg row with LopNr = supplierID, mapped by SupplierDBHelper. A supplierID
        /// of -1 returns null without querying. First() throws InvalidOperationException if the
        /// helper yields no supplier; only SqlException is caught and logged, so that exception
        /// passes through unlogged.
        /// </summary>
        Supplier IZendeTra.GetSupplierByID(Store store, int supplierID)
        {
            SqlDataReader rd = null;
            Supplier supplier = null;
            try
            {
                if (supplierID != -1)
                {
                    using (SqlConnection connection = CreateConnection())
                    {
                        SqlCommand command = new SqlCommand("select * from Levreg v where v.LopNr = @ID", connection);
                        SqlParameter parameter = new SqlParameter("ID", SqlDbType.Int) { Value = supplierID };
                        command.Parameters.Add(parameter);
                        rd = command.ExecuteReader();
                        supplier = SupplierDBHelper.GetSuppliersFromReader(store, rd).First();
                    }
                }
                return supplier;
            }
            catch (SqlException ex)
            {
                errorLogger.LogError(ex);
                throw;
            }
            finally
            {
                if (rd != null)
                {
                    rd.Close();
                }
            }
        }

        /// <summary>
        /// Works like GetSupplierByID but matches Levreg.Nr through a Char parameter. A null
        /// supplierNumber returns null without a query.
        /// </summary>
        Supplier IZendeTra.GetSupplierByNumber(Store store, string supplierNumber)
        {
            SqlDataReader rd = null;
            Supplier supplier = null;
            try
            {
                if (supplierNumber != null)
                {
                    using (SqlConnection connection = CreateConnection())
                    {
                        SqlCommand command = new SqlCommand("select * from Levreg v where v.Nr = @leverantornr", connection);
                        SqlParameter parameter = new SqlParameter("leverantornr", SqlDbType.Char) { Value = supplierNumber };
                        command.Parameters.Add(parameter);
                        rd = command.ExecuteReader();
                        supplier = SupplierDBHelper.GetSuppliersFromReader(store, rd).First();
                    }
                }
            }
            catch (SqlException ex)
            {
                errorLogger.LogError(ex);
                throw;
            }
            finally
            {
                if (rd != null)
                {
                    rd.Close();
                }
            }
            return supplier;
        }

        /// <summary>
        /// Reads all Levreg rows except any with LopNr -1, matching the -1 guard in
        /// GetSupplierByID. The mapping is left to SupplierDBHelper.
        /// </summary>
        List<Supplier> IZendeTra.GetSuppliers(Store store)
        {
            SqlDataReader rd = null;
            List<Supplier> komp;
            try
            {
                using (SqlConnection connection = CreateConnection())
                {
                    SqlCommand command = new SqlCommand("select * from Levreg v where v.LopNr != -1", connection);
                    rd = command.ExecuteReader();
                    komp = SupplierDBHelper.GetSuppliersFromReader(store, rd);
                }
            }
            catch (SqlException ex)
            {
                errorLogger.LogError(ex);
                throw;
            }
            finally
            {
                if (rd != null)
                {
                    rd.Close();
                }
            }
            return komp;
        }

        /// <summary>
        /// Returns the suppliers that have a levreg_andrad row dated at or after fromDate. As with
        /// departments, the WHERE on the joined table drops suppliers without such a row. A
        /// supplier with several qualifying rows is returned once per row.
        /// </summary>
        List<Supplier> IZendeTra.GetLatestChangedSuppliers(DateTime fromDate, Store store)
        {
            SqlDataReader rd = null;
            List<Supplier> komp;
            try
            {
                using (SqlConnection connection = CreateConnection())
                {
                    const string query = "select * " +
                                         "from Levreg v " +
                                         "left outer join levreg_andrad la on v.LopNr = la.LopNr " +
                                         "where la.datum_andrad >= @senasteUppdatering";
                    SqlCommand command = new SqlCommand(query, connection);
                    SqlParameter parameter = new SqlParameter("senasteUppdatering", SqlDbType.DateTime) { Value = fromDate };
                    command.Parameters.Add(parameter);
                    rd = command.ExecuteReader();
                    komp = SupplierDBHelper.GetSuppliersFromReader(store, rd);
                }
            }
            catch (SqlException ex)
            {
                errorLogger.LogError(ex);
                throw;
            }
            finally
            {
                if (rd != null)
                {
                    rd.Close();
                }
            }
            return komp;
        }

        /// <summary>
        /// Inserts or updates the rabattgrupp row keyed by name, then rewrites its rabattgruppchild
        /// rows from ItemNumbers, all in one transaction. Names are compared trimmed and
        /// lower-cased, so " Summer " and "summer" address the same group. Any return of false
        /// before Commit leaves the transaction uncommitted, and disposing it rolls back what this
        /// connection wrote. GetDepartment(Store, string) runs on its own connection, outside this
        /// transaction.
        /// </summary>
        bool IZendeTra.SetDiscountGroup(Store store, DiscountGroup discountGroup)
        {
            // BeginTransaction needs an open connection, so CreateConnection must return one that
            // is already opened.
            using (SqlConnection connection = CreateConnection())
            using (SqlTransaction transaction = connection.BeginTransaction())
            {
                List<string> existingDiscountGroups = new List<string>();
                string query = "select benamning from rabattgrupp";
                using (SqlCommand cmd = new SqlCommand(query, connection, transaction))
                using (SqlDataReader rd = cmd.ExecuteReader())
                {
                    if (rd.HasRows)
                    {
                        while (rd.Read())
                        {
                            if (rd["benamning"] != DBNull.Value)
                            {
                                // NULL names are skipped. The rest are normalized the same way as
                                // discountGroup.Name below, so the Contains check ignores case and
                                // surrounding spaces.
                                existingDiscountGroups.Add(rd["benamning"].ToString().Trim().ToLower());
                            }
                        }
                    }
                }

                // The counter is read before the branch but only used by the insert path. A stored
                // 41 gives the new group LopNr 42, which UpdateLopNr then records. The update path
                // overwrites lopNr with the existing group's number.
                int lopNr = GetLatestLopNr("rgrupp");
                if (!existingDiscountGroups.Contains(discountGroup.Name.Trim().ToLower()))
                {
                    using (
                        SqlCommand command = new SqlCommand(@"insert into rabattgrupp 
                                                values(@LopNr, @Benamning, @Antal, @Rabatt, @RabattTyp, @Kombi, @FranDatum, @TillDatum, @Enhet, @AntalTill, @RabArtikel, @Varugrupp)",
                                                                connection, transaction))
                    {
                        command.CommandText = @"insert into rabattgrupp 
                                                values(@LopNr, @Benamning, @Antal, @Rabatt, @RabattTyp, @Kombi, @FranDatum, @TillDatum, @Enhet, @AntalTill, @RabArtikel, @Varugrupp)";
                        command.Parameters.Add("@LopNr", SqlDbType.Int);
                        command.Parameters["@LopNr"].Value = ++lopNr;
                        StoreDepartment department = null;
                        if (discountGroup.DepartmentName != null)
                        {
                            department = GetDepartment(store, discountGroup.DepartmentName);
                            // An unknown department is fatal only when there are no item numbers.
                            // When items exist, the group is still inserted and SetParameters
                            // receives null for the department id.
                            if (department == null && !discountGroup.ItemNumbers.Any())
                            {
                                return false;
                            }
                        }
                        DiscountGroupDBHelper.CreateParameters(command);
                        DiscountGroupDBHelper.SetParameters(command, discountGroup, department == null ? (int?)null : department.GroupId);
                        // UpdateLopNr runs only after the insert succeeded, so a failed insert
                        // does not advance the counter.
                        command.ExecuteNonQuery();
                        UpdateLopNr("rgrupp", lopNr);
                        // Children are linked to the lopNr just inserted. A false result leaves
                        // the insert uncommitted.
                        if (!AddChildrenToDiscountGroup(command, store, discountGroup, lopNr))
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    using (SqlCommand command = new SqlCommand(@"update rabattgrupp 
                                                   set Antal=@Antal, Rabatt=@Rabatt, RabattTyp=@RabattTyp, Kombi=@Kombi, FranDatum=@FranDatum, TillDatum=@TillDatum, Enhet=@Enhet, AntalTill=@AntalTill, RabArtikel=@RabArtikel, Varugrupp=@Varugrupp 
                                                   where Benamning=@Benamning",
                                                                connection, transaction))
                    {
                        command.CommandText = @"update rabattgrupp 
                                                   set Antal=@Antal, Rabatt=@Rabatt, RabattTyp=@RabattTyp, Kombi=@Kombi, FranDatum=@FranDatum, TillDatum=@TillDatum, Enhet=@Enhet, AntalTill=@AntalTill, RabArtikel=@RabArtikel, Varugrupp=@Varugrupp 
                                                   where Benamning=@Benamning";
                        // In the update path an unknown department is not an error; SetParameters
                        // simply receives null.
                        StoreDepartment department = null;
                        if (discountGroup.DepartmentName != null)
                        {
                            department = GetDepartment(store, discountGroup.DepartmentName);
                        }
                        DiscountGroupDBHelper.CreateParameters(command);
                        DiscountGroupDBHelper.SetParameters(command, discountGroup, department == null ? (int?)null : department.GroupId);
                        command.ExecuteNonQuery();

                        // The same command, with @Benamning still bound, fetches the existing
                        // group's lopnr, which the child delete and re-insert need.
                        command.CommandText = @"select lopnr from rabattgrupp where Benamning=@Benamning";
                        lopNr = Convert.ToInt32(command.ExecuteScalar());

                        // All existing children are removed before AddChildrenToDiscountGroup
                        // re-adds them. After a successful call the children therefore match
                        // ItemNumbers, and an empty ItemNumbers leaves the group with none.
                        command.CommandText = @"delete from rabattgruppchild
                                                             where lopnrgrupp = @lopnrgrupp";
                        command.Parameters.Add("@lopnrgrupp", SqlDbType.Int);
                        command.Parameters["@lopnrgrupp"].Value = lopNr;
                        command.ExecuteNonQuery();

                        if (!AddChildrenToDiscountGroup(command, store, discountGroup, lopNr))
                        {
                            return false;
                        }
                    }
                }

                // Commit is the only step that makes the changes durable. A failing commit is
                // rolled back, logged and reported as false instead of thrown.
                try
                {
                    transaction.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    errorLogger.LogError(ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Inserts one rabattgruppchild row per item number, reusing the caller's command and
        /// transaction with new text and three added parameters. Each child number comes from the
        /// "rgruppc" counter, read fresh for each item and written back after its insert. A counter
        /// at 10 gives children 11 and 12 for two items. Each row stores item.ItemId rather than
        /// the number string. Returns false at the first number GetItem cannot resolve; with no
        /// item numbers it returns true and does nothing.
        /// </summary>
        private bool AddChildrenToDiscountGroup(SqlCommand cmd, Store store, DiscountGroup discountGroup, int lopNrParent)
        {
            if (discountGroup.ItemNumbers.Any())
            {
                cmd.CommandText = @"insert into rabattgruppchild 
                                       values(@LopNrParent, @LopNrChild, @Varukod)";
                cmd.Parameters.Add("@LopNrParent", SqlDbType.Int);
                cmd.Parameters.Add("@LopNrChild", SqlDbType.Int);
                cmd.Parameters.Add("@Varukod", SqlDbType.Char);

                foreach (string itemnr in discountGroup.ItemNumbers)
                {
                    int lopNrChild = GetLatestLopNr("rgruppc");
                    cmd.Parameters["@LopNrParent"].Value = lopNrParent;
                    cmd.Parameters["@LopNrChild"].Value = ++lopNrChild;
                    StoreItem item = GetItem(store, itemnr);
                    if (item == null)
                    {
                        // Rows already inserted in this loop stay uncommitted; the caller returns
                        // false, and disposing its transaction rolls them back.
                        return false;
                    }
                    cmd.Parameters["@Varukod"].Value = item.ItemId;
                    cmd.ExecuteNonQuery();
                    UpdateLopNr("rgruppc", lopNrChild);
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes a discount group and its rabattgruppchild rows in one transaction, finding the
        /// group with LIKE against the trimmed, lower-cased name. If several rows match, the lopnr
        /// of the last one read is used. A lopnr of 0, including one read from NULL, counts as not
        /// found and returns false. A SqlException on commit is logged and returns false.
        /// </summary>
        bool IZendeTra.DeleteDiscountGroup(Store store, string discountGroupName)
        {
            using (SqlConnection connection = CreateConnection())
            using (SqlTransaction transaction = connection.BeginTransaction())
            {
                using (SqlCommand cmd = new SqlCommand(@"select lopnr
                                                from rabattgrupp
                                                where benamning like @Benamning", connection, transaction))
                {
                    int lopnr = 0;
                    cmd.Parameters.Add("@Benamning", SqlDbType.Char);
                    cmd.Parameters["@Benamning"].Value = discountGroupName.Trim().ToLower();

                    using (SqlDataReader rd = cmd.ExecuteReader())
                    {
                        errorLogger.LogInfo("Försöker ta ut löpnr");
                        if (rd.HasRows)
                        {
                            while (rd.Read())
                            {
                                lopnr = int.Parse(rd["lopnr"] == DBNull.Value ? "0" : rd["lopnr"].ToString());
                                errorLogger.LogInfo($"löpnr hittat! ({lopnr})");
                            }
                        }
                    }

                    // The child rows are deleted before the group in one batch under the
                    // transaction. If the batch throws, the exception propagates and disposing the
                    // transaction undoes both deletes.
                    if (lopnr != 0)
                    {
                        errorLogger.LogInfo("Kör delete queryn");
                        cmd.CommandText = @"delete from RabattgruppChild
                                           where lopnrgrupp=@lopnrgrupp

                                           delete from Rabattgrupp 
                                           where lopnr=@lopnrgrupp";
                        cmd.Parameters.Add("@lopnrgrupp", SqlDbType.Int);
                        cmd.Parameters["@lopnrgrupp"].Value = lopnr;
                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        errorLogger.LogInfo("Hittade inget löpnr");
                        // Nothing has been written at this point; returning without Commit lets
                        // disposal of the transaction roll it back.
                        return false;
                    }
                }
                try
                {
                    errorLogger.LogInfo("Försöker committa");
                    transaction.Commit();
                    return true;
                }
                catch (SqlException ex)
                {
                    errorLogger.LogError(ex);
                    return false;
                }
            }
        }
    }
}
