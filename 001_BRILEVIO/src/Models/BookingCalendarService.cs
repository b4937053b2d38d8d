using System.Collections.Generic;

namespace BRILEVIO.Models
{
    /// <summary>
    /// A bookable service (bokningskalendertjanster). Duration is in minutes; Resources and Tags
    /// hold ids.
    /// </summary>
    public class BookingCalendarService
    {
        public int Id { get; set; }
        public int StoreId { get; set; }
        public string StoreName { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
        public int Duration { get; set; }
        public string Description { get; set; }
        public List<int> Resources { get; set; }
        public List<int> Tags { get; set; }
    }
}
