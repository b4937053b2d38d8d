using System;
using System.Collections.Generic;

namespace BRILEVIO.Models
{
    /// <summary>
    /// A question for free booking times: the resource, the services wanted and the day
    /// (DateTime), or a preferred date with a preferred time as "HH:mm".
    /// </summary>
    public class BookingCalendarFreeTimeSlots
    {
        public int ResourceId { get; set; }
        public List<int> ServiceIds { get; set; }
        public DateTime DateTime { get; set; }
        public DateTime PreferredDate { get; set; }
        public string PreferredTime { get; set; }
    }
}
