using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using BRILEVIO.Enums;
using BRILEVIO.Models;
using BRILEVIO.Models.Helpers;

namespace ZendeTra
{
    public sealed partial class ZendeTra : IZendeTra
    {
        /// <summary>
        /// Saves a web booking in the till's calendar (bokkal). A booking without a till number is
        /// inserted and gets the new LopNr as PCKassaId (New); one the till has is updated
        /// (Updated), or deleted when it is removed (Deleted). A till number that the till no
        /// longer has, or a removed booking the till never had, is left alone (Ignored). Any
        /// failure is logged and gives Error.
        /// </summary>
        BookingCalendarBookingStatus IZendeTra.SetBooking(BookingCalendarBooking booking, string apiPath)
        {
            try
            {
                using (var connection = CreateConnection())
                {
                    bool exists = false;
                    if (booking.PCKassaId > 0)
                    {
                        using (var cmd = new SqlCommand("select LopNr from bokkal where LopNr = @LopNr", connection))
                        {
                            cmd.Parameters.AddWithValue("@LopNr", booking.PCKassaId);
                            using (var reader = cmd.ExecuteReader())
                            {
                                exists = reader.HasRows;
                            }
                        }
                    }

                    if (booking.IsRemoved || (booking.PCKassaId > 0 && !exists))
                    {
                        if (!exists)
                        {
                            return BookingCalendarBookingStatus.Ignored;
                        }
                        using (var cmd = new SqlCommand("delete from bokkal where LopNr = @LopNr", connection))
                        {
                            cmd.Parameters.AddWithValue("@LopNr", booking.PCKassaId);
                            cmd.ExecuteNonQuery();
                        }
                        return BookingCalendarBookingStatus.Deleted;
                    }

                    object customerId = DBNull.Value;
                    if (!string.IsNullOrEmpty(booking.CustomerNo))
                    {
                        using (var cmd = new SqlCommand("select LopNr from kundregister where KundNr = @KundNr", connection))
                        {
                            cmd.Parameters.AddWithValue("@KundNr", booking.CustomerNo);
                            customerId = cmd.ExecuteScalar() ?? DBNull.Value;
                        }
                    }

                    // The date is stored as text in the till's own format, the one GetBookings
                    // reads back.
                    bool dayFirst = _country == "FR" || _country == "UK" || ((_country == "Norge" || _country == "Finland") && _norgeOwnDate);
                    string date = booking.StartTime.ToString(dayFirst ? "dd/MM/yyyy" : DateTimeFormat.DefaultDate, CultureInfo.InvariantCulture);

                    int lopNr = booking.PCKassaId;
                    string query = @"update bokkal set anvid = @anvid, Datum = @Datum, StartTid = @StartTid, SlutTid = @SlutTid,
                                         LopNrKund = @LopNrKund, MobilNamn = @MobilNamn, Notering = @Notering
                                     where LopNr = @LopNr";
                    if (!exists)
                    {
                        using (var cmd = new SqlCommand("select max(LopNr) from bokkal", connection))
                        {
                            var max = cmd.ExecuteScalar();
                            lopNr = (max == null || max == DBNull.Value ? 0 : Convert.ToInt32(max)) + 1;
                        }
                        query = @"insert into bokkal (LopNr, anvid, Datum, StartTid, SlutTid, bokflik, LopNrKund, MobilNamn, Notering)
                                  values (@LopNr, @anvid, @Datum, @StartTid, @SlutTid, 1, @LopNrKund, @MobilNamn, @Notering)";
                    }

                    using (var cmd = new SqlCommand(query, connection))
                    {
                        cmd.Parameters.AddWithValue("@LopNr", lopNr);
                        cmd.Parameters.AddWithValue("@anvid", booking.Resource.PCKassaId);
                        cmd.Parameters.AddWithValue("@Datum", date);
                        cmd.Parameters.AddWithValue("@StartTid", booking.StartTime.ToString(DateTimeFormat.DefaultTime, CultureInfo.InvariantCulture));
                        cmd.Parameters.AddWithValue("@SlutTid", booking.EndTime.ToString(DateTimeFormat.DefaultTime, CultureInfo.InvariantCulture));
                        cmd.Parameters.Add(new SqlParameter("@LopNrKund", System.Data.SqlDbType.Int) { Value = customerId });
                        cmd.Parameters.AddWithValue("@MobilNamn", booking.Contact ?? "");
                        cmd.Parameters.AddWithValue("@Notering", booking.Note ?? "");
                        cmd.ExecuteNonQuery();
                    }

                    if (exists)
                    {
                        return BookingCalendarBookingStatus.Updated;
                    }
                    booking.PCKassaId = lopNr;
                    return BookingCalendarBookingStatus.New;
                }
            }
            catch (Exception ex)
            {
                errorLogger.LogError(ex);
                return BookingCalendarBookingStatus.Error;
            }
        }

        /// <summary>
        /// The numbers of the bookings deleted in the till since the last call, as the till notes
        /// them in bokkal_borttagen; the rows read are removed, so each number is handed out once.
        /// </summary>
        List<int> IZendeTra.GetDeletedBookings()
        {
            var ids = new List<int>();
            using (var connection = CreateConnection())
            {
                using (var cmd = new SqlCommand("select LopNr from bokkal_borttagen", connection))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ids.Add(Convert.ToInt32(reader["LopNr"]));
                    }
                }
                foreach (int id in ids)
                {
                    using (var cmd = new SqlCommand("delete from bokkal_borttagen where LopNr = @LopNr", connection))
                    {
                        cmd.Parameters.AddWithValue("@LopNr", id);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            return ids;
        }

        /// <summary>
        /// The till's SMS confirmation settings (SMSInst), null when it has none.
        /// </summary>
        SMSConfirm IZendeTra.GetSMSInfo(SqlConnection con)
        {
            SqlConnection connection = con ?? CreateConnection();
            try
            {
                using (var cmd = new SqlCommand("select Aktiv, Avsandare, Meddelande from SMSInst", connection))
                using (var reader = cmd.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        return null;
                    }
                    return new SMSConfirm
                    {
                        Active = DbToString(reader["Aktiv"]).Trim().ToUpper() == "J",
                        Sender = DbToString(reader["Avsandare"]).Trim(),
                        Message = DbToString(reader["Meddelande"]).Trim()
                    };
                }
            }
            finally
            {
                if (con == null)
                {
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// A department's VAT code (vargrupp.Moms: the rate in percent) as a multiplier: "25"
        /// gives 1.25. An empty or unreadable code counts as no VAT (1).
        /// </summary>
        private decimal GetVat(string vatCode)
        {
            decimal percent;
            if (decimal.TryParse(vatCode, NumberStyles.Number, CultureInfo.InvariantCulture, out percent))
            {
                return 1 + percent / 100;
            }
            return 1;
        }

        /// <summary>
        /// The store item with this item number (konfektyr.ArtikelNr), null when the till has
        /// none.
        /// </summary>
        private StoreItem GetItem(Store store, string itemNumber)
        {
            var ids = new List<int>();
            using (var connection = CreateConnection())
            using (var cmd = new SqlCommand("select VaruKod from konfektyr where ArtikelNr = @ArtikelNr", connection))
            {
                cmd.Parameters.AddWithValue("@ArtikelNr", itemNumber);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int id;
                        if (int.TryParse(Convert.ToString(reader["VaruKod"]), out id))
                        {
                            ids.Add(id);
                        }
                    }
                }
            }
            return ids.Any() ? ((IZendeTra)this).GetItems(store, ids).FirstOrDefault() : null;
        }
    }
}
