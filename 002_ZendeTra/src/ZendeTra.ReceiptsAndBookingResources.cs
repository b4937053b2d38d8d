/*
 * Reads receipts, booking-calendar staff, staff schedules, schedule change entries and bookings
 * from a SQL Server database and maps the rows into model objects stamped with the given store's
 * id. Each method gets a connection from CreateConnection, runs one query, and replaces DBNull
 * values with defaults such as -1, 0, "" or 1900/January. GetChangedResourceSchedules reads the
 * Bemanning_andrad change entries and puts each entry's Id in ScheduleChangeId, and
 * DeleteChangedResourceSchedules deletes entries by those Ids. GetReciepts only collects receipt
 * numbers and loads each receipt through GetReciept. Errors are logged through errorLogger; most
 * methods then rethrow, but the delete method does not.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using BRILEVIO.Models;
using BRILEVIO.Models.Helpers;
using ZendeTra.HelpClasses;
using Enums = BRILEVIO.Enums;
using SQLHelper = ZendeTra.HelpClasses.SQLHelper;

namespace ZendeTra
{
    public sealed partial class ZendeTra : IZendeTra
    {
        /// <summary>
        /// Finds receipt numbers greater than recieptnumber in both varuaterkop and varuforsalj
        /// whose sale date and time are at or before a cutoff one minute in the past. It then loads
        /// each receipt through GetReciept and drops null results. The result is an empty list, not
        /// null, when nothing matches.
        /// </summary>
        List<Sales> IZendeTra.GetReciepts(int recieptnumber, Store store)
        {
            // Declared outside the try so the finally block can release them even when the query
            // or a later GetReciept call throws.
            SqlConnection connection = null;
            SqlCommand command = null;
            SqlDataReader dr = null;

            try
            {
                List<int> ReceiptIdsToSend = new List<int>();
                List<Sales> sales = new List<Sales>();

                DateTime now = DateTime.Now;

                // With the clock at 10:05:30 the cutoff becomes 10:04:30, so rows stamped in the
                // current minute are left for a later call.
                now = now.AddMinutes(-1);

                using (connection = CreateConnection())
                {
                    // A row qualifies when its date is before the cutoff date, or when it is on
                    // that date with a time at or before the cutoff time. UNION merges the two
                    // tables and removes numbers found in both.
                    command = new SqlCommand("select distinct forsnr " +
                                             "from varuaterkop " +
                                             "where forsnr > @recieptnumber " +
                                             "	AND (salddatum < @salddatum " +
                                             "		OR (salddatum <= @salddatum " +
                                             "			AND klockslag <= @klockslag))" +
                                             "UNION" +
                                             "(" +
                                             "	select distinct forsnr " +
                                             "	from varuforsalj " +
                                             "	where forsnr > @recieptnumber " +
                                             "		AND (salddatum < @salddatum " +
                                             "			OR (salddatum <= @salddatum " +
                                             "				AND klockslag <= @klockslag)) " +
                                             ")", connection);

                    SqlParameter currentParameter = new SqlParameter("recieptnumber", SqlDbType.Int) {Value = recieptnumber};
                    command.Parameters.Add(currentParameter);

                    // Date and time go in as the current culture's short date and short time
                    // strings, so the comparison only lines up when salddatum and klockslag are
                    // stored in that same text form.
                    currentParameter = new SqlParameter("salddatum", SqlDbType.NVarChar) {Value = now.ToShortDateString()};
                    command.Parameters.Add(currentParameter);

                    currentParameter = new SqlParameter("klockslag", SqlDbType.NVarChar) {Value = now.ToShortTimeString()};
                    command.Parameters.Add(currentParameter);

                    dr = command.ExecuteReader();

                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            // The query returns the column as forsnr. The SqlDataReader indexer
                            // falls back to a case-insensitive name match, so "ForsNr" still finds
                            // it.
                            ReceiptIdsToSend.Add(Convert.ToInt32(dr["ForsNr"]));
                        }
                    }
                }

                if (ReceiptIdsToSend.Count > 0)
                {
                    // Receipts are loaded after the reader's connection block has closed, with one
                    // GetReciept call per number. The query has no ORDER BY, so the list order is
                    // not fixed.
                    foreach (var receiptId in ReceiptIdsToSend.Distinct())
                    {
                        var reciept = ((IZendeTra) this).GetReciept(receiptId, store);

                        if (reciept != null)
                        {
                            sales.Add(reciept);
                        }
                    }
                }

                return sales;
            }
            catch (Exception exception)
            {
                errorLogger.LogError(exception);
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
            finally
            {
                // Runs on both success and failure. The connection was already disposed by the
                // using block, and disposing it a second time has no effect.
                if (dr != null) dr.Close();
                if (command != null) command.Dispose();
                if (connection != null) connection.Dispose();
            }
        }

        /// <summary>
        /// Returns the users flagged with BokFlik = 1 in BokKalAnv, joined to Anvandare for their
        /// full name, leaving out the user named 'Admin'. Returns null rather than an empty list
        /// when no row matches.
        /// </summary>
        List<BookingCalendarResource> IZendeTra.GetResources(Store store)
        {
            using (var connection = CreateConnection())
            {
                using (var cmd = new SqlCommand(@"SELECT bka.AnvID
	                                    , a.FullNamn
                                    FROM BokKalAnv bka
                                    INNER JOIN Anvandare a
	                                    ON bka.AnvID = a.ID
                                    WHERE BokFlik = 1
	                                    AND anvnamn != 'Admin'", connection))
                {
                    try
                    {
                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                var perSonList = new List<BookingCalendarResource>();

                                while (reader.Read())
                                {
                                    // A null AnvID maps to -1 and a null name maps to "". Every
                                    // resource built here has IsSentFromPCKassa set to true.
                                    perSonList.Add(new BookingCalendarResource
                                    {
                                        PCKassaId = reader["AnvID"] == DBNull.Value ? -1 : Convert.ToInt32(reader["AnvID"]),
                                        StoreId = store.Id,
                                        FullName = reader["FullNamn"] == DBNull.Value ? "" : Convert.ToString(reader["FullNamn"]).Trim(),
                                        IsSentFromPCKassa = true
                                    });
                                }

                                return perSonList;
                            }
                        }
                    }
                    catch (SqlException exception)
                    {
                        errorLogger.LogError(exception);
                        throw;
                    }
                }
            }
            // Reached only when the query returns no rows.
            return null;
        }

        /// <summary>
        /// Returns Bemanning schedule rows for booking-calendar users other than 'Admin' whose end
        /// day falls on or after yesterday. Returns null when none match.
        /// </summary>
        List<BookingCalendarResourceSchedule> IZendeTra.GetResourceSchedules(Store store)
        {
            List<BookingCalendarResourceSchedule> resourceScheduleList = null;

            try
            {
                using (var connection = CreateConnection())
                {
                    // The DateAdd chain builds the end date from Ar, Manad and Slut, starting at
                    // SQL day 0 (1900-01-01). For Ar=2024, Manad=3, Slut=15 it adds 124 years, 2
                    // months and 14 days, giving 2024-03-15. If Slut is larger than the month's
                    // length, SQL rolls the date into the following month, while the C# mapping
                    // below clamps it to the month's last day.
                    using (var cmd = new SqlCommand(@"SELECT b.LopNr 
	                                    , b.Anvid
	                                    , b.Ar
	                                    , b.Manad
	                                    , b.Start
	                                    , b.Slut
	                                    , b.StartTid
	                                    , b.SlutTid
                                    FROM Bemanning b
                                    INNER JOIN BokKalAnv bka
	                                    ON b.Anvid = bka.AnvID
                                    INNER JOIN Anvandare a
	                                    ON b.AnvID = a.ID
                                    WHERE bka.BokFlik = 1
	                                    AND a.AnvNamn != 'Admin'
	                                    AND DateAdd(day, b.Slut - 1, 
                                            DateAdd(month, b.Manad - 1, 
                                            DateAdd(Year, b.Ar - 1900, 0)))  >= CAST(@datetime AS DATETIME)", connection))
                    {
                        // Yesterday is formatted as yyyy-MM-dd and cast to DATETIME in SQL, so
                        // schedules that ended yesterday are still returned. For example, on
                        // 2024-03-16 a schedule with end day 2024-03-15 passes the filter.
                        string date = DateTime.Now.AddDays(-1)
                            .ToLocalTime()
                            .ToString("yyyy-MM-dd");

                        // The value is sent as varchar, and the CAST in the query turns it into a
                        // date.
                        cmd.Parameters.Add(new SqlParameter("@datetime", SqlDbType.VarChar) { Value = date });

                        using (var reader = cmd.ExecuteReader())
                        {

                            if (reader.HasRows)
                            {
                                resourceScheduleList = new List<BookingCalendarResourceSchedule>();

                                while (reader.Read())
                                {
                                    // Null year and month fall back to 1900 and January so the
                                    // DateTime constructor still receives usable numbers.
                                    int year = reader["Ar"] == DBNull.Value ? 1900 : Convert.ToInt32(reader["Ar"]);

                                    int month = reader["Manad"] == DBNull.Value ? 1 : Convert.ToInt32(reader["Manad"]);

                                    // Start is stored one below the first day, so Start=4 becomes
                                    // day 5 and Start=0 becomes day 1. Slut is already the day
                                    // number, matching the Slut - 1 offset in the SQL filter. A
                                    // null Start or Slut gives day 1.
                                    int startDay = reader["Start"] == DBNull.Value ? 1 : Convert.ToInt32(reader["Start"]) + 1;
                                    int endDay = reader["Slut"] == DBNull.Value ? 1 : Convert.ToInt32(reader["Slut"]);

                                    DateTime startDate;
                                    // If the day is out of range, a day below 1 becomes the 1st
                                    // and a day past the month's length becomes the last day. For
                                    // example, startDay 31 in April gives April 30. The remaining
                                    // else branch skips the row with continue.
                                    try
                                    {
                                        startDate = new DateTime(year, month, startDay);
                                    }
                                    catch (ArgumentOutOfRangeException)
                                    {
                                        if (startDay < 1)
                                        {
                                            startDate = new DateTime(year, month, 1);
                                        }
                                        else if (startDay > DateTime.DaysInMonth(year, month))
                                        {
                                            startDate = new DateTime(year, month, DateTime.DaysInMonth(year, month));
                                        }
                                        else
                                            continue;
                                    }

                                    // The end day is clamped the same way, so a Slut of 0 becomes
                                    // the 1st and a Slut of 32 in January becomes January 31.
                                    DateTime endDate;
                                    try
                                    {
                                        endDate = new DateTime(year, month, endDay);
                                    }
                                    catch (ArgumentOutOfRangeException)
                                    {
                                        if (endDay < 1)
                                        {
                                            endDate = new DateTime(year, month, 1);
                                        }
                                        else if (endDay > DateTime.DaysInMonth(year, month))
                                        {
                                            endDate = new DateTime(year, month, DateTime.DaysInMonth(year, month));
                                        }
                                        else
                                            continue;
                                    }

                                    // PCKassaId comes from LopNr and PCKassaUserId from Anvid.
                                    // Action None and ScheduleChangeId -1 distinguish these
                                    // full-list rows from the change entries built in
                                    // GetChangedResourceSchedules.
                                    resourceScheduleList.Add(new BookingCalendarResourceSchedule
                                    {
                                        StoreId = store.Id,
                                        PCKassaId = reader["LopNr"] == DBNull.Value ? -1 : Convert.ToInt32(reader["LopNr"]),
                                        PCKassaUserId = reader["Anvid"] == DBNull.Value ? -1 : Convert.ToInt32(reader["Anvid"]),
                                        StartDate = startDate,
                                        EndDate = endDate,
                                        StartTime = reader["StartTid"] == DBNull.Value ? "" : Convert.ToString(reader["StartTid"]).Trim(),
                                        EndTime = reader["SlutTid"] == DBNull.Value ? "" : Convert.ToString(reader["SlutTid"]).Trim(),
                                        Action = Enums.BookingCalendarResourceScheduleAction.None,
                                        ScheduleChangeId = -1
                                    });
                                }
                            }
                        }
                    }
                }

                // Stays null when the query returned no rows.
                return resourceScheduleList;
            }
            catch (Exception exception)
            {
                errorLogger.LogError(exception);
                throw;
            }
        }

        /// <summary>
        /// Reads every Bemanning_andrad change entry in Id order, together with the current
        /// Bemanning row it points to. The RIGHT JOIN keeps entries whose schedule row no longer
        /// exists, and the IS NULL alternatives in the WHERE clause keep them past the filters. The
        /// left joins give those entries null columns.
        /// </summary>
        List<BookingCalendarResourceSchedule> IZendeTra.GetChangedResourceSchedules(Store store)
        {
            List<BookingCalendarResourceSchedule> resourceScheduleList = null;

            try
            {
                using (var connection = CreateConnection())
                {
                    using (var cmd = new SqlCommand(@"SELECT b.LopNr, b.Anvid, b.Manad, b.Ar, b.Start, b.Slut, b.StartTid, b.SlutTid, ba.Id, ba.LopNrBemanning, ba.Action 
                                            FROM Bemanning b
                                            RIGHT JOIN Bemanning_andrad ba
	                                            ON b.LopNr = ba.LopNrBemanning 
                                            LEFT JOIN BokKalAnv bka
	                                            ON b.Anvid = bka.AnvID
                                            LEFT JOIN Anvandare a
	                                            ON b.AnvID = a.ID
                                            WHERE (bka.BokFlik = 1 OR bka.BokFlik IS NULL)
	                                            AND (a.AnvNamn != 'Admin' OR a.AnvNamn IS NULL)
                                            ORDER BY ba.Id", connection))
                    {
                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                resourceScheduleList = new List<BookingCalendarResourceSchedule>();
                                while (reader.Read())
                                {
                                    // A null LopNr means the change entry has no matching
                                    // Bemanning row, which the code below treats as a deletion.
                                    int loopNumber = reader["LopNr"] == DBNull.Value ? -1 : Convert.ToInt32(reader["LopNr"]);
                                    Enums.BookingCalendarResourceScheduleAction scheduleAction = Enums.BookingCalendarResourceScheduleAction.Insert;

                                    // A missing Action is read as "I". The code is trimmed and
                                    // upper-cased first, so " u" counts as an update. Any
                                    // unrecognised code keeps the Insert default set just above.
                                    switch (reader["Action"] == DBNull.Value ? "I" : Convert.ToString(reader["Action"]).Trim().ToUpper())
                                    {
                                        case "I":
                                            scheduleAction = Enums.BookingCalendarResourceScheduleAction.Insert;
                                            break;
                                        case "U":
                                            scheduleAction = Enums.BookingCalendarResourceScheduleAction.Update;
                                            break;
                                        case "D":
                                            scheduleAction = Enums.BookingCalendarResourceScheduleAction.Delete;
                                            break;
                                    }

                                    // Deletes, and any entry with no live schedule row, become
                                    // Delete entries that carry only the schedule number from
                                    // LopNrBemanning, the store and the change id. For example, a
                                    // "U" entry whose Bemanning row was removed is reported as a
                                    // Delete.
                                    if (scheduleAction == Enums.BookingCalendarResourceScheduleAction.Delete || loopNumber == -1)
                                    {
                                        scheduleAction = Enums.BookingCalendarResourceScheduleAction.Delete;

                                        resourceScheduleList.Add(new BookingCalendarResourceSchedule
                                        {
                                            PCKassaId = reader["LopNrBemanning"] == DBNull.Value ? -1 : Convert.ToInt32(reader["LopNrBemanning"]),
                                            StoreId = store.Id,
                                            Action = scheduleAction,
                                            ScheduleChangeId = reader["Id"] == DBNull.Value ? -1 : Convert.ToInt32(reader["Id"])
                                        });
                                    }
                                    else
                                    {
                                        // Uses the same date derivation and clamping as
                                        // GetResourceSchedules. A row skipped by continue is left
                                        // out of the result, so its change id is not reported.
                                        int year = reader["Ar"] == DBNull.Value ? 1900 : Convert.ToInt32(reader["Ar"]);

                                        int month = reader["Manad"] == DBNull.Value ? 1 : Convert.ToInt32(reader["Manad"]);

                                        int startDay = reader["Start"] == DBNull.Value ? 1 : Convert.ToInt32(reader["Start"]) + 1;
                                        int endDay = reader["Slut"] == DBNull.Value ? 1 : Convert.ToInt32(reader["Slut"]);

                                        DateTime startDate;
                                        try
                                        {
                                            startDate = new DateTime(year, month, startDay);
                                        }
                                        catch (ArgumentOutOfRangeException)
                                        {
                                            if (startDay < 1)
                                            {
                                                startDate = new DateTime(year, month, 1);
                                            }
                                            else if (startDay > DateTime.DaysInMonth(year, month))
                                            {
                                                startDate = new DateTime(year, month, DateTime.DaysInMonth(year, month));
                                            }
                                            else
                                                continue;
                                        }

                                        DateTime endDate;
                                        try
                                        {
                                            endDate = new DateTime(year, month, endDay);
                                        }
                                        catch (ArgumentOutOfRangeException)
                                        {
                                            if (endDay < 1)
                                            {
                                                endDate = new DateTime(year, month, 1);
                                            }
                                            else if (endDay > DateTime.DaysInMonth(year, month))
                                            {
                                                endDate = new DateTime(year, month, DateTime.DaysInMonth(year, month));
                                            }
                                            else
                                                continue;
                                        }

                                        // ScheduleChangeId carries the Bemanning_andrad Id, which
                                        // is the value DeleteChangedResourceSchedules takes to
                                        // remove the entry.
                                        resourceScheduleList.Add(new BookingCalendarResourceSchedule
                                        {
                                            StoreId = store.Id,
                                            PCKassaId = loopNumber,
                                            PCKassaUserId = reader["Anvid"] == DBNull.Value ? -1 : Convert.ToInt32(reader["Anvid"]),
                                            StartDate = startDate,
                                            EndDate = endDate,
                                            StartTime = reader["StartTid"] == DBNull.Value ? "" : Convert.ToString(reader["StartTid"]).Trim(),
                                            EndTime = reader["SlutTid"] == DBNull.Value ? "" : Convert.ToString(reader["SlutTid"]).Trim(),
                                            Action = scheduleAction,
                                            ScheduleChangeId = reader["Id"] == DBNull.Value ? -1 : Convert.ToInt32(reader["Id"])
                                        });
                                    }
                                }
                            }
                        }
                    }
                }

                // Stays null when there are no change entries.
                return resourceScheduleList;
            }
            catch (Exception exception)
            {
                errorLogger.LogError(exception);
                throw;
            }
        }

        /// <summary>
        /// Removes the given Bemanning_andrad entries in a single DELETE. A null or empty list does
        /// nothing. Exceptions are logged but not rethrown, so the caller gets no signal that the
        /// delete failed.
        /// </summary>
        void IZendeTra.DeleteChangedResourceSchedules(List<int> ids)
        {
            try
            {
                if (ids == null || ids.Count == 0)
                {
                    return;
                }

                // Builds a comma-separated id list. For example, [3, 7, 9] becomes "3,7,9," and
                // then "3,7,9" after the trailing comma is trimmed.
                string idString = "";

                foreach (int id in ids)
                {
                    idString += id + ",";
                }

                idString = idString.TrimEnd(',');

                using (var connection = CreateConnection())
                {
                    string update = @"DELETE FROM Bemanning_andrad
                                            WHERE Id IN (" + idString + ")";

                    using (var cmd = new SqlCommand(update, connection))
                    {
                        // The affected row count is not checked, and ids with no matching row are
                        // ignored by the IN clause.
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exception)
            {
                errorLogger.LogError(exception);
            }
        }

        /// <summary>
        /// Returns bokkal bookings with BokFlik = 1 for booking-calendar users other than 'Admin',
        /// each with its customer number and a resource built from the user columns. Returns null
        /// when no rows come back.
        /// </summary>
        List<BookingCalendarBooking> IZendeTra.GetBookings(Store store)
        {
            using (var connection = CreateConnection())
            {
                // The SQL expression built from b.Datum with _country and _norgeOwnDate is aliased
                // FormatedDate and read back below. With select *, several tables contribute
                // columns with the same name. The reader indexer returns the first column matching
                // a name, so which table supplies LopNr, ID and similar columns depends on the
                // column order of b, a, ba and k.
                var query = $@"select *, k.KundNr, {SQLHelper.SqlStringToDateTime("b.Datum", _country, _norgeOwnDate, true)} AS FormatedDate
                            from bokkal b
                            left join anvandare a on a.id = b.anvid
							inner join bokkalanv ba on a.ID = ba.AnvID
                            left join kundregister k on b.LopNrKund = k.LopNr
                            where b.bokflik = 1 and ba.bokflik = 1 and a.anvnamn != 'Admin'";

                using (var cmd = new SqlCommand(query, connection))
                {
                    try
                    {
                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                var bookingList = new List<BookingCalendarBooking>();
                                while (reader.Read())
                                {
                                    var booking = new BookingCalendarBooking();
                                    // A null LopNr maps to 0 here, whereas the other methods use
                                    // -1.
                                    booking.PCKassaId = reader["LopNr"] == DBNull.Value ? 0 : Convert.ToInt32(reader["LopNr"]);
                                    booking.StoreId = store.Id;
                                    booking.CustomerNo = reader["KundNr"] == DBNull.Value ? "" : Convert.ToString(reader["KundNr"]);

                                    booking.Resource = new BookingCalendarResource
                                    {
                                        PCKassaId = Convert.ToInt32(reader["ID"]),
                                        StoreId = store.Id,
                                        FullName = reader["FullNamn"] == DBNull.Value ? "" : Convert.ToString(reader["FullNamn"]).Trim(),
                                        IsSentFromPCKassa = true
                                    };

                                    // A row without a FormatedDate gets DateTime.MinValue and is
                                    // then skipped by the check below.
                                    DateTime date = reader["FormatedDate"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(reader["FormatedDate"]);

                                    if (date != DateTime.MinValue)
                                    {
                                        // Builds text such as the date rendered with
                                        // DateTimeFormat.DefaultDate, a space, and StartTid like
                                        // "09:30". If the time column is null, only the date and a
                                        // trailing space remain.
                                        string startDate = date.ToString(DateTimeFormat.DefaultDate) + " " + (reader["StartTid"] == DBNull.Value ? "" : Convert.ToString(reader["StartTid"]));
                                        string endDate = date.ToString(DateTimeFormat.DefaultDate) + " " + (reader["SlutTid"] == DBNull.Value ? "" : Convert.ToString(reader["SlutTid"]));
                                        //Skrevs om till try/catch för att DateTime.Parse/TryParse inte bara läser från 
                                        //kulturen, den verkar läsa vart som helst som den kan få tag på, så som från konfigurationsfilen. 
                                        //Det skulle fungera med FormatExeption, men fel informationen skulle hamna der.
                                        try
                                        {
                                            // SpecifyKind only relabels the parsed value as Utc
                                            // and does not shift it, so 09:30 stays 09:30.
                                            booking.StartTime = DateTime.Parse(startDate);
                                            booking.StartTime = DateTime.SpecifyKind(booking.StartTime, DateTimeKind.Utc);
                                            booking.EndTime = DateTime.Parse(endDate);
                                            booking.EndTime = DateTime.SpecifyKind(booking.EndTime, DateTimeKind.Utc);
                                        }
                                        catch (Exception exception)
                                        {
                                            errorLogger.LogError(exception);
                                            continue;
                                        }

                                        booking.Contact = reader["MobilNamn"] == DBNull.Value ? "" : Convert.ToString(reader["MobilNamn"]).Trim();
                                        booking.Note = reader["Notering"] == DBNull.Value ? "" : Convert.ToString(reader["Notering"]).Trim();

                                        bookingList.Add(booking);
                                    }
                                }

                                // Can be empty if every row was skipped for a missing date or a
                                // parse failure.
                                return bookingList;
                            }
                        }
                    }
                    catch (SqlException exception)
                    {
                        errorLogger.LogError(exception);
                        throw;
                    }
                }
            }
            // Reached only when the query returns no rows.
            return null;
        }
    }
}
