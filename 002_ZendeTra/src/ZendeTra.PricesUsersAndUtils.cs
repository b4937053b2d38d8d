/*
 * Connects the program's chain-level models to a PCKassa store database in two ways: through the
 * PCKassaAPI library, for temporary prices, users and connection or licence checks, and through
 * direct SQL on `_connectionString`, for customer categories, deletes, counters, invoice and item
 * lookups and change-tracking schema. Every direct-SQL member opens its own connection through
 * CreateConnection, so no connection or transaction is shared between calls. CreateConnection logs
 * a SqlException from opening and rethrows it. When a temporary price carries a chain customer
 * category, SetTemporaryPrice calls GetCustomerCategory, which finds or inserts the matching
 * category row and returns it as a PCKassa category. CreateMissingTables and UpdateTables set up
 * the *_andrad tables and the triggers that record inserts, updates and deletes on kundregister,
 * levreg, vargrupp and Bemanning.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Data.SqlClient;
using BRILEVIO.Enums;
using BRILEVIO.Models;
using PCKassaAPI;
using Currency = BRILEVIO.Enums.Currency;
using User = BRILEVIO.Models.User;

namespace ZendeTra
{
    public sealed partial class ZendeTra : IZendeTra
    {
        #region Temporary price
        /// <summary>
        /// Writes a chain temporary price into the PCKassa database at path for one store and
        /// returns the PCKassa id, or -1 if committing the local transaction fails. If the store's
        /// entry already has a PcKassaId, the existing PCKassa row is updated; otherwise a new row
        /// is created. price.TemporaryPriceStores must contain an entry whose StoreId equals
        /// store.Id, because First throws InvalidOperationException when none matches.
        /// </summary>
        int IZendeTra.SetTemporaryPrice(string path, Store store, BRILEVIO.Models.TemporaryPrice price)
        {
            // The connection and transaction are opened on this class's own connection string. The
            // PCKassaAPI calls below are given only path and are not handed this transaction.
            using (SqlConnection connection = CreateConnection())
            {
                using (SqlTransaction transaction = connection.BeginTransaction())
                {
                    var pckassaApi = new PCKassaAPI.PCKassaAPI(path, DbConnectionType.Database);
                    // A null PcKassaId selects the create branch, and a non-null one selects the
                    // update branch. In the create branch the id is not known until it is read
                    // back after saving.
                    var pckassaId = price.TemporaryPriceStores.First(x => x.StoreId == store.Id).PcKassaId;
                    // The item is looked up by the chain item number and attached to the price in
                    // both branches. A new price's id is later found among this item's temporary
                    // prices.
                    var pcKassaItem = pckassaApi.GetItemByItemNumber(price.ChainItem.ItemNumber);
                    if (pckassaId != null)
                    {
                        // Loads the stored PCKassa row so the fields assigned below overwrite it
                        // in place rather than building a fresh object.
                        var updateTemporaryPrice = pckassaApi.GetTemporaryPriceById((int) pckassaId);
                        // A chain category is resolved through GetCustomerCategory, which may
                        // insert it and runs on its own separate connection. No chain category
                        // gives a null PCKassa category.
                        updateTemporaryPrice.CustomerCategory = price.ChainCustomerCategory != null
                                                                    ? GetCustomerCategory(
                                                                        price.ChainCustomerCategory)
                                                                    : null;
                        // The start is DateFrom plus an optional time of day. With TimeFrom
                        // "08:30", the start becomes 08:30 on the DateFrom day, and a blank or
                        // whitespace TimeFrom keeps DateFrom unchanged. TimeSpan.Parse throws
                        // FormatException on text it cannot read.
                        updateTemporaryPrice.DateAndTimeFrom = string.IsNullOrWhiteSpace(price.TimeFrom)
                                                                   ? price.DateFrom
                                                                   : price.DateFrom.Add(
                                                                       TimeSpan.Parse(price.TimeFrom));
                        // The end follows the same rule on DateTo. A null DateTo means an
                        // open-ended price and is stored as DateTime.MaxValue; in that case TimeTo
                        // is ignored even if it is filled in.
                        updateTemporaryPrice.DateAndTimeTo = price.DateTo != null
                                                                 ? string.IsNullOrWhiteSpace(price.TimeTo)
                                                                       ? (DateTime) price.DateTo
                                                                       : ((DateTime) price.DateTo).Add(
                                                                           TimeSpan.Parse(price.TimeTo))
                                                                 : DateTime.MaxValue;
                        updateTemporaryPrice.Description = price.Text;
                        updateTemporaryPrice.Item = pcKassaItem;
                        updateTemporaryPrice.SellPrice = price.Price;
                        // The seven weekday flags are copied one to one from the chain price.
                        updateTemporaryPrice.Monday = price.Monday;
                        updateTemporaryPrice.Tuesday = price.Tuesday;
                        updateTemporaryPrice.Wednesday = price.Wednesday;
                        updateTemporaryPrice.Thursday = price.Thursday;
                        updateTemporaryPrice.Friday = price.Friday;
                        updateTemporaryPrice.Saturday = price.Saturday;
                        updateTemporaryPrice.Sunday = price.Sunday;
                        // Saves the updated row. The id in pckassaId stays valid, so it is what
                        // the method returns.
                        pckassaApi.SaveTemporaryPrice(updateTemporaryPrice);
                    }
                    else
                    {
                        // Builds the new row with exactly the same field rules as the update
                        // branch, so a change to one branch's rule has to be made in both. No id
                        // is set here.
                        var newTempPrice = new PCKassaAPI.TemporaryPrice()
                                               {
                                                   CustomerCategory = price.ChainCustomerCategory != null
                                                                          ? GetCustomerCategory(
                                                                              price.ChainCustomerCategory)
                                                                          : null,
                                                   DateAndTimeFrom = string.IsNullOrWhiteSpace(price.TimeFrom)
                                                                         ? price.DateFrom
                                                                         : price.DateFrom.Add(
                                                                             TimeSpan.Parse(price.TimeFrom)),
                                                   DateAndTimeTo = price.DateTo != null
                                                                       ? string.IsNullOrWhiteSpace(price.TimeTo)
                                                                             ? (DateTime) price.DateTo
                                                                             : ((DateTime) price.DateTo).Add(
                                                                                 TimeSpan.Parse(price.TimeTo))
                                                                       : DateTime.MaxValue,
                                                   Description = price.Text,
                                                   Item = pcKassaItem,
                                                   SellPrice = price.Price,
                                                   Monday = price.Monday,
                                                   Tuesday = price.Tuesday,
                                                   Wednesday = price.Wednesday,
                                                   Thursday = price.Thursday,
                                                   Friday = price.Friday,
                                                   Saturday = price.Saturday,
                                                   Sunday = price.Sunday
                                               };
                        // After this save, the new row's id is found only by reading back the
                        // item's temporary prices below.
                        pckassaApi.SaveTemporaryPrice(newTempPrice);
                    }

                    // Only the commit and the id read-back are guarded. Exceptions from the
                    // lookups, time parsing or saves above propagate to the caller uncaught.
                    try
                    {
                        transaction.Commit();

                        // An updated price keeps its id; a new one has the item's highest.
                        return pckassaId ?? pckassaApi.GetTemporaryPricesByItem(pcKassaItem).Max(x => x.Id);
                    }
                    catch (Exception ex)
                    {
                        // The failure is rolled back, logged and turned into a -1 return value
                        // instead of an exception.
                        transaction.Rollback();
                        errorLogger.LogError(ex);
                        return -1;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the TillfalligtPris row whose LopNr equals lopNr in the local database. It
        /// returns lopNr when a row was removed, or -1 when none matched, for example for an id
        /// that is already gone. A commit failure is rolled back, logged and rethrown rather than
        /// turned into -1.
        /// </summary>
        int IZendeTra.DeleteTemporaryPrice(Store store, int lopNr)
        {
            using (SqlConnection connection = CreateConnection())
            {
                using (SqlTransaction transaction = connection.BeginTransaction())
                {
                    using (
                        SqlCommand command = new SqlCommand(@"delete from TillfalligtPris
                                           where LopNr = @LopNr", connection, transaction))
                    {
                        // The id is passed as a parameter, not concatenated into the SQL text.
                        command.Parameters.AddWithValue("@LopNr", lopNr);
                        // The affected-row count is read before the commit, and it alone decides
                        // between lopNr and -1.
                        int result = command.ExecuteNonQuery();

                        try
                        {
                            transaction.Commit();
                            return result > 0 ? lopNr : -1;
                        }
                        catch (Exception ex)
                        {
                            transaction.Rollback();
                            errorLogger.LogError(ex);
                            throw;
                        }
                    }
                }
            }
        }
        #endregion

        #region Customer Category
        /// <summary>
        /// Returns the PCKassa customer category whose Kategori matches chainCustomerCategory.Name,
        /// inserting one first if none is found. The name is used as a LIKE pattern, so % or _
        /// inside it also match other names. The lookup reads kundkat, while the insert and the id
        /// read-back use KundKategori.
        /// </summary>
        private PCKassaAPI.CustomerCategory GetCustomerCategory(ChainCustomerCategory chainCustomerCategory)
        {
            using (SqlConnection connection = CreateConnection())
            {
                using (SqlTransaction transaction = connection.BeginTransaction())
                {
                    using (SqlCommand command = new SqlCommand(@"select *
                                              from kundkat
                                              where Kategori like @Name", connection, transaction))
                    {
                        // With no wildcard characters in the name, LIKE behaves as an equality
                        // test under the column's collation.
                        command.Parameters.AddWithValue("@Name", chainCustomerCategory.Name);

                        using (SqlDataReader r = command.ExecuteReader())
                        {
                            // The first matching row is mapped and returned at once, and any
                            // further matches are ignored. Leaving the using blocks disposes the
                            // uncommitted transaction, which rolls it back; nothing has been
                            // written on this path.
                            if (r.HasRows)
                            {
                                while (r.Read())
                                {
                                    var result = new PCKassaAPI.CustomerCategory()
                                                     {
                                                         Id = DbToInt(r["LopNr"]),
                                                         Category = DbToString(r["Kategori"]),
                                                         DiscountCustomerNumber = DbToString(r["KundNr"]),
                                                         HandlingCharge = DbToBool(r["ExpAvgift"]),
                                                         InsuranceCompany = DbToBool(r["FBolag"]),
                                                         NoBonus = DbToBool(r["EjBonus"]),
                                                         Note = DbToString(r["Anteckning"]),
                                                         RequireIdentification = DbToBool(r["KravID"]),
                                                         SPCSCode = DbToString(r["Kod"])
                                                     };
                                    return result;
                                }
                            }
                        }

                        // Reached only when the lookup found no row. The VALUES list is positional
                        // and has no column list, so the order must match the table's column
                        // order. The two 'I' literals and the trailing null fill columns that
                        // ChainCustomerCategory has no value for.
                        command.CommandText = @"insert into KundKategori
                                                    values (@Name, @Note, @InsuranceCompany, @SPCSCode, 'I', 'I', @HandlingCharge, @RequireId, @NoBonus, @DiscountCustomerNumber, null)";

                        // Clearing is needed because the command still holds @Name from the
                        // lookup, and the insert adds @Name again together with its other
                        // parameters.
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@Name", chainCustomerCategory.Name);
                        command.Parameters.AddWithValue("@Note", chainCustomerCategory.Note);
                        // The four boolean flags are stored as 'J' or 'N' through ToPcKassaBool,
                        // not as bit values.
                        command.Parameters.AddWithValue("@InsuranceCompany",
                                                        ToPcKassaBool(chainCustomerCategory.InsuranceCompany));
                        command.Parameters.AddWithValue("@SPCSCode", chainCustomerCategory.SPCSCode);
                        command.Parameters.AddWithValue("@HandlingCharge",
                                                        ToPcKassaBool(chainCustomerCategory.HandlingCharge));
                        command.Parameters.AddWithValue("@RequireId",
                                                        ToPcKassaBool(
                                                            chainCustomerCategory.RequireIdentification));
                        command.Parameters.AddWithValue("@NoBonus",
                                                        ToPcKassaBool(chainCustomerCategory.NoBonus));
                        command.Parameters.AddWithValue("@DiscountCustomerNumber",
                                                        chainCustomerCategory.DiscountCustomerNumber);

                        // The insert runs inside the transaction and is kept only if the commit
                        // below succeeds.
                        command.ExecuteNonQuery();

                        try
                        {
                            // A failed commit is rolled back, logged and rethrown, so no
                            // half-created category is returned.
                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            transaction.Rollback();
                            errorLogger.LogError(ex);
                            throw;
                        }

                        // Re-reads the row by name to obtain the LopNr the database assigned to
                        // the inserted category.
                        command.CommandText = @"select LopNr
                                                    from KundKategori
                                                    where Kategori like @Name";
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@Name", chainCustomerCategory.Name);

                        // i stays 0 when no row matches. With several matching names, the last row
                        // read wins, because every row overwrites i.
                        int i = 0;
                        using (SqlDataReader r = command.ExecuteReader())
                        {
                            if (r.HasRows)
                            {
                                while (r.Read())
                                {
                                    i = Convert.ToInt32(r["LopNr"]);
                                }
                            }
                            // The returned category is built from the chain values and the read
                            // LopNr, not re-read column by column from the table.
                            if (i != 0)
                            {
                                return new PCKassaAPI.CustomerCategory()
                                           {
                                               Id = i,
                                               Category = chainCustomerCategory.Name,
                                               DiscountCustomerNumber =
                                                   chainCustomerCategory.DiscountCustomerNumber,
                                               HandlingCharge = chainCustomerCategory.HandlingCharge,
                                               InsuranceCompany = chainCustomerCategory.InsuranceCompany,
                                               NoBonus = chainCustomerCategory.NoBonus,
                                               Note = chainCustomerCategory.Note,
                                               RequireIdentification =
                                                   chainCustomerCategory.RequireIdentification,
                                               SPCSCode = chainCustomerCategory.SPCSCode
                                           };
                            }
                        }
                    }
                }
            }
            // Reached only when the read-back finds no LopNr, so the caller gets a plain Exception
            // with no message.
            throw new Exception();
        }
        #endregion

        #region StoreUser
        /// <summary>
        /// Reads every user from the PCKassa database at path and tags each one with store.Id. It
        /// returns null, not an empty list, when the API returns null.
        /// </summary>
        List<StoreUser> IZendeTra.GetUsers(string path, Store store)
        {
            var pckassaApi = new PCKassaAPI.PCKassaAPI(path, DbConnectionType.Database);
            var pcKassaUsers = pckassaApi.GetUsers();
            if (pcKassaUsers != null)
            {
                // PersonalCard maps to StaffCard and UserName to Username. The password is copied
                // as the API returns it.
                return pcKassaUsers.Select(
                    user =>
                    new StoreUser()
                        {
                            StoreId = store.Id,
                            PcKassaId = user.Id,
                            Email = user.Email,
                            FullName = user.FullName,
                            Password = user.Password,
                            StaffCard = user.PersonalCard,
                            Signature = user.Signature,
                            Username = user.UserName
                        }).ToList();
            }

            return null;
        }

        /// <summary>
        /// Looks up one PCKassa user by signature and maps it the same way as GetUsers, returning
        /// null when the API finds none.
        /// </summary>
        StoreUser IZendeTra.GetUser(string path, Store store, string sign)
        {
            var pckassaApi = new PCKassaAPI.PCKassaAPI(path, DbConnectionType.Database);
            var pcKassaUser = pckassaApi.GetUserBySignature(sign);
            if (pcKassaUser != null)
            {
                return new StoreUser()
                           {
                               StoreId = store.Id,
                               PcKassaId = pcKassaUser.Id,
                               Email = pcKassaUser.Email,
                               FullName = pcKassaUser.FullName,
                               Password = pcKassaUser.Password,
                               StaffCard = pcKassaUser.PersonalCard,
                               Signature = pcKassaUser.Signature,
                               Username = pcKassaUser.UserName
                           };
            }
            return null;
        }
        #endregion

        #region Utils
        /// <summary>
        /// Encodes a flag as 'J' for true and 'N' for false, the same letters IsDLR and the Faktura
        /// query test against.
        /// </summary>
        private char ToPcKassaBool(bool value)
        {
            return value ? 'J' : 'N';
        }

        /// <summary>
        /// NULL becomes an empty string, so callers cannot tell a NULL column from an empty one.
        /// </summary>
        private string DbToString(object value)
        {
            return value != DBNull.Value ? Convert.ToString(value) : "";
        }

        /// <summary>
        /// NULL becomes 0. Other values go through their text form, so text that is not a whole
        /// number, such as "1.5", throws FormatException.
        /// </summary>
        private int DbToInt(object value)
        {
            return value != DBNull.Value ? Convert.ToInt32(value.ToString()) : 0;
        }

        private bool DbToBool(object value)
        {
            // NULL gives false. Otherwise the column's text must parse as "True" or "False"
            // (case-insensitive), or Convert.ToBoolean throws FormatException.
            return value != DBNull.Value && Convert.ToBoolean(value.ToString());
        }

        /// <summary>
        /// Reads the counter stored in LopNr under Typ = table. It returns 0 when no row has that
        /// Typ, and the last row read when several do. No transaction is used, so the value can
        /// change before a later UpdateLopNr call writes a new one.
        /// </summary>
        private int GetLatestLopNr(string table)
        {
            using (SqlConnection connection = CreateConnection())
            {
                using (SqlCommand command = new SqlCommand("select tal from LopNr where Typ = @Typ", connection))
                {
                    int val = 0;
                    command.Parameters.AddWithValue("@Typ", table);
                    using (SqlDataReader r = command.ExecuteReader())
                    {
                        if (r.HasRows)
                        {
                            while (r.Read())
                            {
                                // A NULL tal has empty text, and Int32.Parse throws
                                // FormatException on it.
                                val = Int32.Parse(r["tal"].ToString());
                            }
                        }
                    }
                    return val;
                }
            }
        }

        /// <summary>
        /// Stores a counter value under Typ = table. It tries an update first and inserts a new
        /// LopNr row only when no existing row had that Typ, so repeated calls keep a single row
        /// per Typ.
        /// </summary>
        private void UpdateLopNr(string table, int lopNr)
        {
            using (SqlConnection connection = CreateConnection())
            {
                using (
                    SqlCommand command = new SqlCommand("update LopNr set Tal = @Tal where Typ = @Typ ",
                                                        connection))
                {
                    command.Parameters.AddWithValue("@Typ", table);
                    command.Parameters.AddWithValue("@Tal", lopNr);
                    var r = command.ExecuteNonQuery();
                    if (r <= 0)
                    {
                        // The insert is positional with three values, and the third column gets an
                        // empty string.
                        command.CommandText = "insert into LopNr values(@Typ, @Tal, '')";
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@Typ", table);
                        command.Parameters.AddWithValue("@Tal", lopNr);
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Each call opens a new connection that the caller owns and must dispose. A SqlException
        /// while opening is logged here and rethrown, so a caller that also catches SqlException
        /// and logs will record it twice.
        /// </summary>
        private SqlConnection CreateConnection()
        {
            var conn = new SqlConnection(_connectionString);

            try
            {
                conn.Open();
            }
            catch (SqlException ex)
            {
                errorLogger.LogError(ex);

                throw;
            }

            return conn;
        }
        #endregion

        #region Misc
        /// <summary>
        /// Creates four change-log tables and the triggers that fill them, and drops the
        /// *_changed_new triggers if they are present. Every step is guarded by a sysobjects
        /// existence check, so running it again leaves objects already created as they are. The
        /// whole script is sent as one batch in a single command, and a SqlException is logged and
        /// rethrown.
        /// </summary>
        void IZendeTra.CreateMissingTables()
        {
            try
            {
                using (var connection = CreateConnection())
                {
                    // A table is created only when no user table (xtype 'U') of that name exists
                    // in dbo. A changed column layout is therefore not applied to an existing
                    // table; UpdateTables handles that case for kundregister_andrad.
                    var sqlQuery = @"IF  NOT EXISTS (SELECT * FROM sysobjects  
                                WHERE id = OBJECT_ID(N'[dbo].[kundregister_andrad]') AND xtype in (N'U')) 
                                BEGIN 
                                create table kundregister_andrad
                                (
	                                id int identity(1, 1),
	                                lopnrkund int,
	                                datum smalldatetime not null,
	                                datum_andrad smalldatetime not null
                                )
                                END

                                IF  NOT EXISTS (SELECT * FROM sysobjects  
                                WHERE id = OBJECT_ID(N'[dbo].[levreg_andrad]') AND xtype in (N'U')) 
                                BEGIN
                                create table levreg_andrad
                                (
	                                id int identity(1, 1),
	                                LopNr int,
	                                datum smalldatetime not null,
	                                datum_andrad smalldatetime not null
                                )
                                END

                                IF  NOT EXISTS (SELECT * FROM sysobjects  
                                WHERE id = OBJECT_ID(N'[dbo].[vargrupp_andrad]') AND xtype in (N'U')) 
                                BEGIN
                                create table vargrupp_andrad
                                (
	                                id int identity(1, 1),
	                                gruppid int,
	                                datum smalldatetime not null,
	                                datum_andrad smalldatetime not null
                                )
                                END

                                IF  NOT EXISTS (SELECT * FROM sysobjects  
                                WHERE id = OBJECT_ID(N'[dbo].[Bemanning_andrad]') AND xtype in (N'U')) 
                                BEGIN 
                                create table Bemanning_andrad
                                (
	                                Id int identity(1, 1),
	                                LopNrBemanning int,
	                                Action char(1),
	                                Datum_andrad smalldatetime not null
                                )
                                END
                    ";

                    // The kundregister insert and update triggers are created together, guarded
                    // only by the insert trigger's name. Each body is wrapped in EXEC because
                    // CREATE TRIGGER must start its own batch. Updates only refresh datum_andrad
                    // on rows already logged, so a customer inserted before the trigger existed
                    // gets no log row from later updates. The empty CATCH blocks keep a logging
                    // error from failing the customer write itself.
                    sqlQuery += @"
                                IF NOT EXISTS (SELECT name FROM sysobjects
                                WHERE name = 'tr_kundregister_inserted' AND type = 'TR')
                                begin
                                    EXEC('
                                        create trigger tr_kundregister_inserted
                                        on kundregister after insert
                                        as
	                                        begin try
		                                        insert into kundregister_andrad (lopnrkund, datum, datum_andrad)
		                                        select lopnr, getdate(), getdate()
		                                        from inserted
	                                        end try
	                                        begin catch
	                                        end catch
                                    ')
                                    exec('
                                    create trigger tr_kundregister_updated
                                    on kundregister after update
                                    as
	                                    begin try
		                                    update kundregister_andrad set datum_andrad = getdate()
		                                    from inserted
		                                    where lopnrkund = inserted.lopnr
	                                    end try
	                                    begin catch
	                                    end catch
                                    ')
                                end

                                IF EXISTS (SELECT name FROM sysobjects
                                WHERE name = 'tr_kund_changed_new' AND type = 'TR')
                                EXEC('
                                    drop trigger tr_kund_changed_new
                                ')
                    ";

                    // The same pattern applies to levreg, keyed on lopnr. Each insert adds a
                    // levreg_andrad row, each update refreshes datum_andrad on the matching row,
                    // and tr_levreg_changed_new is dropped if it is present.
                    sqlQuery += @"
                                IF NOT EXISTS (SELECT name FROM sysobjects
                                WHERE name = 'tr_levreg_inserted' AND type = 'TR')
                                begin
                                    EXEC('
                                    create trigger tr_levreg_inserted
                                    on levreg after insert
                                    as
	                                    begin try
		                                    insert into levreg_andrad (lopnr, datum, datum_andrad)
		                                    select inserted.lopnr, getdate(), getdate()
		                                    from inserted
	                                    end try
	                                    begin catch
	                                    end catch
	                                ')
	                                exec('
                                    create trigger tr_levreg_updated
                                    on levreg after update
                                    as
	                                    begin try
		                                    update levreg_andrad set datum_andrad = getdate()
		                                    from inserted
		                                    where levreg_andrad.lopnr = inserted.lopnr
	                                    end try
	                                    begin catch
	                                    end catch
	                                ')
                                end

                                IF EXISTS (SELECT name FROM sysobjects
                                WHERE name = 'tr_levreg_changed_new' AND type = 'TR')
                                EXEC('
                                    drop trigger tr_levreg_changed_new
                                ')
                    ";

                    // The same pattern applies to vargrupp, keyed on gruppid. Each insert adds a
                    // vargrupp_andrad row, each update refreshes datum_andrad on the matching row,
                    // and tr_vargrupp_changed_new is dropped if it is present.
                    sqlQuery += @"
                                IF NOT EXISTS (SELECT name FROM sysobjects
                                WHERE name = 'tr_vargrupp_inserted' AND type = 'TR')
                                begin
                                    EXEC('

                                    create trigger tr_vargrupp_inserted
                                    on vargrupp after insert
                                    as
	                                    begin try
		                                    insert into vargrupp_andrad (gruppid, datum, datum_andrad)
		                                    select inserted.gruppid, getdate(), getdate()
		                                    from inserted
	                                    end try
	                                    begin catch
	                                    end catch
	                                ')
	                                exec('
                                    create trigger tr_vargrupp_updated
                                    on vargrupp after update
                                    as
	                                    begin try
		                                    update vargrupp_andrad set datum_andrad = getdate()
		                                    from inserted
		                                    where vargrupp_andrad.gruppid = inserted.gruppid
	                                    end try
	                                    begin catch
	                                    end catch
	                                ')
                                end

                                IF EXISTS (SELECT name FROM sysobjects
                                WHERE name = 'tr_vargrupp_changed_new' AND type = 'TR')
                                EXEC('
                                    drop trigger tr_vargrupp_changed_new
                                ')
                    ";

                    // Bemanning works differently: each of its three triggers is checked and
                    // created on its own. Every insert, update or delete appends a new
                    // Bemanning_andrad row with Action 'I', 'U' or 'D', rather than updating a row
                    // in place, so deletes are recorded too. The quotes around the Action letters
                    // are doubled because the body sits inside an EXEC string.
                    sqlQuery += @"
                                IF NOT EXISTS (SELECT name FROM sysobjects
                                WHERE name = 'tr_bemanning_inserted' AND type = 'TR')
                                BEGIN
                                    EXEC('
                                        CREATE TRIGGER tr_bemanning_inserted
                                            ON  Bemanning 
                                            AFTER INSERT
                                        AS 
                                        BEGIN TRY
	                                        -- SET NOCOUNT ON added to prevent extra result sets from
	                                        -- interfering with SELECT statements.
	                                        SET NOCOUNT ON;

	                                        INSERT INTO Bemanning_andrad (LopNrBemanning, Action, Datum_andrad)
	                                        SELECT i.LopNr, ''I'',  getdate()
	                                        FROM inserted i

                                        END TRY
                                        BEGIN CATCH
                                        END CATCH
	                                ')
                                END 

                                IF NOT EXISTS (SELECT name FROM sysobjects
                                WHERE name = 'tr_bemanning_updated' AND type = 'TR')
                                BEGIN
	                                EXEC('
                                        CREATE TRIGGER tr_bemanning_updated
                                           ON  Bemanning 
                                           AFTER UPDATE
                                        AS 
                                        BEGIN TRY
	                                        -- SET NOCOUNT ON added to prevent extra result sets from
	                                        -- interfering with SELECT statements.
	                                        SET NOCOUNT ON;

	                                        INSERT INTO Bemanning_andrad (LopNrBemanning, Action, Datum_andrad)
	                                        SELECT u.LopNr, ''U'',  getdate()
	                                        FROM inserted u

                                        END TRY
                                        BEGIN CATCH
                                        END CATCH
	                                ')
                                END

                                IF NOT EXISTS (SELECT name FROM sysobjects
                                WHERE name = 'tr_bemanning_deleted' AND type = 'TR')
                                BEGIN
                                    EXEC('
                                        CREATE TRIGGER tr_bemanning_deleted
                                           ON  Bemanning 
                                           AFTER DELETE
                                        AS 
                                        BEGIN TRY
	                                        -- SET NOCOUNT ON added to prevent extra result sets from
	                                        -- interfering with SELECT statements.
	                                        SET NOCOUNT ON;

	                                        INSERT INTO Bemanning_andrad (LopNrBemanning, Action, Datum_andrad)
	                                        SELECT d.LopNr, ''D'',  getdate()
	                                        FROM deleted d

                                        END TRY
                                        BEGIN CATCH
                                        END CATCH
	                                ')
                                END
                    ";

                    // All the blocks run in this one ExecuteNonQuery, so an error in any part
                    // surfaces here and is logged and rethrown below.
                    var command = new SqlCommand(sqlQuery, connection);
                    command.ExecuteNonQuery();
                }
            }

            catch (SqlException ex)
            {
                errorLogger.LogError(ex);
                throw;
            }
        }

        /// <summary>
        /// Rebuilds kundregister_andrad when it still has a kundnr column. It drops the table with
        /// all its logged rows and recreates it with the lopnrkund layout that CreateMissingTables
        /// and the kundregister triggers expect. A table without that column is left untouched, so
        /// repeated calls do nothing further.
        /// </summary>
        void IZendeTra.UpdateTables()
        {
            try
            {
                using (var connection = CreateConnection())
                {
                    var command =
                        new SqlCommand(@"IF EXISTS (
                                SELECT * 
                                FROM INFORMATION_SCHEMA.COLUMNS
                                WHERE TABLE_NAME = 'kundregister_andrad'
                                AND COLUMN_NAME = 'kundnr')
                                BEGIN
                                    DROP TABLE kundregister_andrad
                                    CREATE TABLE kundregister_andrad
                                    (
                                        id int identity(1, 1),
                                        lopnrkund int,
                                        datum smalldatetime not null,
                                        datum_andrad smalldatetime not null
                                    )
                                END", connection);

                    command.ExecuteNonQuery();
                }
            }

            catch (SqlException ex)
            {
                errorLogger.LogError(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the Nr of every Faktura row that has a number, has Utskriven and Fakturerad both
        /// set to 'J', and has status OB or KF. It returns null, not an empty list, when no row
        /// matches. Any error is logged and rethrown.
        /// </summary>
        List<int> IZendeTra.GetAllInvoiceNos(Store store)
        {
            SqlConnection connection = null;
            SqlCommand command = null;
            SqlDataReader r = null;
            List<int> invoices = null;

            try
            {
                // Assigning to the outer variable inside using still disposes the connection when
                // the block ends, before the finally below runs.
                using (connection = CreateConnection())
                {
                    string query = @"SELECT Nr
                              FROM Faktura
                              WHERE Nr IS NOT NULL
                                    AND Utskriven = 'J' 
                                    AND Fakturerad = 'J'
                                    AND status IN ('OB', 'KF')";

                    command = new SqlCommand(query, connection);

                    r = command.ExecuteReader();

                    if (r.HasRows)
                    {
                        invoices = new List<int>();

                        while (r.Read())
                        {
                            // The DBNull test only guards the conversion, since the query already
                            // excludes rows with a NULL Nr.
                            invoices.Add(r["Nr"] == DBNull.Value ? 0 : Convert.ToInt32(r["Nr"]));
                        }
                    }
                }

                return invoices;
            }

            catch (Exception ex)
            {
                errorLogger.LogError(ex);
                throw;
            }

            finally
            {
                // r and command are declared outside the try so this block can close and dispose
                // them whether the read succeeds or throws.
                if (r != null) r.Close();
                if (command != null) command.Dispose();
            }
        }

        /// <summary>
        /// Returns the distinct varukod values from konfektyr in ascending order, skipping NULLs.
        /// An empty table gives null, while a table whose codes are all NULL gives an empty list. A
        /// code that cannot convert to int throws, and the error is logged and rethrown.
        /// </summary>
        List<int> IZendeTra.GetAllItemsIds(Store store)
        {
            SqlCommand command = null;
            SqlDataReader r = null;
            List<int> items = null;

            try
            {
                using (SqlConnection connection = CreateConnection())
                {
                    command = new SqlCommand(@"SELECT distinct varukod
                                FROM konfektyr
                                ORDER BY varukod", connection);

                    r = command.ExecuteReader();

                    if (r.HasRows)
                    {
                        items = new List<int>();

                        while (r.Read())
                        {
                            if (r["varukod"] != DBNull.Value)
                            {
                                items.Add(Convert.ToInt32(r["varukod"]));
                            }
                        }
                    }
                }

                return items;
            }

            catch (Exception ex)
            {
                errorLogger.LogError(ex);
                throw;
            }

            finally
            {
                if (r != null) r.Close();
                if (command != null) command.Dispose();
            }
        }

        /// <summary>
        /// Returns true when any foretag row has DLR equal to "J" in any letter case. NULL counts
        /// as "N", and an empty table gives false. Text with surrounding spaces, such as " J", does
        /// not match.
        /// </summary>
        bool IZendeTra.IsDLR()
        {
            SqlCommand command = null;
            SqlDataReader r = null;
            bool result = false;

            try
            {
                using (SqlConnection connection = CreateConnection())
                {
                    string query = @"SELECT DLR 
                                  FROM foretag";

                    command = new SqlCommand(query, connection);

                    r = command.ExecuteReader();

                    if (r.HasRows)
                    {
                        while (r.Read())
                        {
                            var dlr = r["DLR"] == DBNull.Value ? "N" : Convert.ToString(r["DLR"]);

                            if (dlr.ToUpper().Equals("J"))
                            {
                                result = true;
                            }
                        }
                    }
                }

                return result;
            }

            catch (Exception ex)
            {
                errorLogger.LogError(ex);
                throw;
            }

            finally
            {
                if (r != null) r.Close();
                if (command != null) command.Dispose();
            }
        }

        /// <summary>
        /// Returns the highest ForsNr in VaruForsalj, or -1 in three cases: the table is empty (MAX
        /// gives NULL), the value does not parse as an int, or any exception occurs. Errors are
        /// logged and, unlike the other readers in this class, not rethrown.
        /// </summary>
        int IZendeTra.GetLatestRecieptNumber()
        {
            try
            {
                using (var connection = CreateConnection())
                {
                    using (var command = new SqlCommand(@"select max(ForsNr) as ForsNr
                                           from VaruForsalj", connection))
                    {
                        using (var reader = command.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    // MAX without GROUP BY always yields exactly one row. NULL is
                                    // turned into empty text, so TryParse fails and control falls
                                    // through to the -1 return.
                                    var res = reader["ForsNr"] == DBNull.Value ? "" : Convert.ToString(reader["ForsNr"]);
                                    int result;
                                    if (int.TryParse(res, out result))
                                    {
                                        return result;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                errorLogger.LogError(ex);
            }

            return -1;
        }
        #endregion

        #region Checker

        /// <summary>
        /// Reports whether the PCKassa database at path can be reached. Any exception from building
        /// the API or checking the connection counts as false and is not logged.
        /// </summary>
        bool IZendeTra.CheckPCKassaApi(string path)
        {
            try
            {
                var pckassaApi = new PCKassaAPI.PCKassaAPI(path, DbConnectionType.Database);
                return pckassaApi.CheckDatabaseConnection();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true only when the licence type reported for path is LicenseType.Sharp. Errors
        /// are logged and give false.
        /// </summary>
        bool IZendeTra.IsSharpCustomer(string path)
        {
            try
            {
                var pckassaApi = new PCKassaAPI.PCKassaAPI(path, DbConnectionType.Database);
                return pckassaApi.CheckLicenseType() == LicenseType.Sharp;
            }
            catch (Exception ex)
            {
                errorLogger.LogError(ex);
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Turns a net amount and a percentage text into a gross amount. For "25%", the discount is
        /// 25, the factor is (100 - 25) / 100 = 0.75, and a net of 100 gives 133.33…; text without
        /// a trailing % gives 0. A factor of 0 (a 100% discount) would divide by zero, so net is
        /// returned unchanged. source must not be null, and Convert.ToDecimal uses the current
        /// culture and throws on text it cannot parse.
        /// </summary>
        private decimal CalculateDiscount(string source, decimal net)
        {
            if (source.Trim() != "" && source.Trim().EndsWith("%"))
            {
                // Only '%' characters are trimmed here. Leading or trailing spaces left around the
                // number are accepted by the decimal parse.
                decimal discount = Convert.ToDecimal(source.Trim(new char[] { '%' }));
                decimal test = (100 - discount) / 100;
                if (test == 0)
                    return Convert.ToDecimal(net);
                else
                    return Convert.ToDecimal(net) / test;
            }
            else
                return 0;
        }

        /// <summary>
        /// Maps the currency enum to the currency name strings this class uses. Any value other
        /// than the seven listed falls back to "Svenska Kr", the same as SEK.
        /// </summary>
        private string GetPcKassaCurrency(Currency currency)
        {
            switch (currency)
            {
                case Currency.SEK:
                    return "Svenska Kr";
                case Currency.NOK:
                    return "Norska Kr";
                case Currency.DKK:
                    return "Danska Kr";
                case Currency.EUR:
                    return "Euro";
                case Currency.USD:
                    return "USDollar";
                case Currency.HKD:
                    return "HKDollar";
                case Currency.GBP:
                    return "Pund";
                default:
                    return "Svenska Kr";
            }
        }

        /// <summary>
        /// Maps four exact country names to those same currency strings, comparing
        /// case-sensitively. Any other name, including null, returns an empty string rather than a
        /// default currency.
        /// </summary>
        private string CountryToCurrency(string country)
        {
            if (country == "Sverige")
                return "Svenska Kr";
            if (country == "Norge")
                return "Norska Kr";
            if (country == "Danmark")
                return "Danska Kr";
            if (country == "Finland")
                return "Euro";
            return "";
        }

        /// <summary>
        /// Returns true when at least one Faktura row has Nr equal to invoiceNumber. The parameter
        /// is added with an explicit Int type instead of AddWithValue. Errors are logged wrapped in
        /// an exception that names this method, then the original exception is rethrown.
        /// </summary>
        bool IZendeTra.CheckIfInvoiceExists(int invoiceNumber)
        {
            bool result = false;

            try
            {
                using (SqlConnection connection = CreateConnection())
                {
                    const string query = @"SELECT *
                                    FROM Faktura
                                    WHERE Nr = @invoiceNumber";

                    using (var command = new SqlCommand(query, connection))
                    {
                        var parameter = new SqlParameter("invoiceNumber", System.Data.SqlDbType.Int)
                                            {
                                                Value = invoiceNumber
                                            };

                        command.Parameters.Add(parameter);

                        SqlDataReader reader = command.ExecuteReader();
                        // Only HasRows is checked, so the columns returned by SELECT * are never
                        // read.
                        if (reader.HasRows)
                        {
                            result = true;
                        }
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                errorLogger.LogError(new Exception("CheckIfInvoiceExists()", ex));
                throw;
            }
        }
    }
}
