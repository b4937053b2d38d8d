/*
 * Groups one store's short pick lists and pick list schedules under that store's id and name.
 */
using System.Collections.Generic;

namespace BRILEVIO.Models
{
    public class StorePickList
    {
        public int StoreId { get; set; }

        public string StoreName { get; set; }

        public List<ShortPickList> ShortPickLists { get; set; }

        public List<PickListSchedule> PickListSchedules { get; set; }
    }
}
