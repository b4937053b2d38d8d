namespace BRILEVIO.Models
{
    /// <summary>
    /// A tag that groups a store's services (bokningskalendertaggar).
    /// </summary>
    public class BookingCalendarServiceTag
    {
        public int Id { get; set; }
        public int StoreId { get; set; }
        public string StoreName { get; set; }
        public string Tag { get; set; }
        public int SortIndex { get; set; }
    }
}
