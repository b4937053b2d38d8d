using System;
using System.Collections.Generic;

namespace BRILEVIO.Controllers.HelpClasses
{
    public static class TimeTable
    {
        /// <summary>
        /// The time slots of today from fromHour to toHour o'clock, both included, every
        /// minutes minutes: CreateTimeTable(10, 21, 30) gives 10:00, 10:30, ..., 21:00.
        /// </summary>
        public static List<DateTime> CreateTimeTable(int fromHour, int toHour, int minutes)
        {
            var slots = new List<DateTime>();
            for (var slot = DateTime.Today.AddHours(fromHour); slot <= DateTime.Today.AddHours(toHour); slot = slot.AddMinutes(minutes))
            {
                slots.Add(slot);
            }
            return slots;
        }
    }
}
