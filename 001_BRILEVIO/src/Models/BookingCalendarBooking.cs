using System;
using System.Collections.Generic;

namespace BRILEVIO.Models
{
    /// <summary>
    /// A booking in the web booking calendar (bokningskalenderbokningar). WellaVexId is the
    /// booking's number in the till: 0 while unconfirmed, -1 when rejected.
    /// </summary>
    public class BookingCalendarBooking
    {
        public int Id { get; set; }
        public int WellaVexId { get; set; }

        /// <summary>
        /// The till's name for WellaVexId (the program was renamed); both name the same value.
        /// </summary>
        public int PCKassaId
        {
            get { return WellaVexId; }
            set { WellaVexId = value; }
        }

        public int StoreId { get; set; }
        public string CustomerNo { get; set; }
        public BookingCalendarUser User { get; set; }
        public BookingCalendarResource Resource { get; set; }
        public List<BookingCalendarService> Services { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string Contact { get; set; }
        public string Note { get; set; }
        public bool IsCreatedInWebOffice { get; set; }
        public bool IsRemoved { get; set; }
        public bool IsNotCancellable { get; set; }
    }
}
