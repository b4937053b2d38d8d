using System;
using System.Collections.Generic;
using BRILEVIO.Enums;

namespace BRILEVIO.Models
{
    /// <summary>
    /// A working period of a resource from the till (Bemanning): PCKassaId is the period's
    /// number, PCKassaUserId the resource's, times are "HH:mm". ScheduleChangeId is the till's
    /// change row (-1 for none). The answer to a post carries ResponseMessage and the
    /// ScheduleChangeIds that were saved (SuccessfullChangeIds).
    /// </summary>
    public class BookingCalendarResourceSchedule
    {
        public int StoreId { get; set; }
        public int PCKassaId { get; set; }
        public int PCKassaUserId { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public BookingCalendarResourceScheduleAction Action { get; set; }
        public int ScheduleChangeId { get; set; }
        public string ResponseMessage { get; set; }
        public List<int> SuccessfullChangeIds { get; set; }
    }
}
