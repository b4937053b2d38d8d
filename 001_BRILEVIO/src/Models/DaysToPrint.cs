namespace BRILEVIO.Models
{
    /// <summary>
    /// Pick-list template (MallarPlockListor): the weekdays it prints on, how many days back each
    /// weekday's list reaches, and whether it prints in the afternoon. StoreId and StoreName are
    /// set when the template is listed for a store.
    /// </summary>
    public class DaysToPrint
    {
        public int Id { get; set; }
        public string TemplateName { get; set; }
        public int StoreId { get; set; }
        public string StoreName { get; set; }
        public bool Monday { get; set; }
        public bool Tuesday { get; set; }
        public bool Wednesday { get; set; }
        public bool Thursday { get; set; }
        public bool Friday { get; set; }
        public bool Saturday { get; set; }
        public bool Sunday { get; set; }
        public int MondayDaysBack { get; set; }
        public int TuesdayDaysBack { get; set; }
        public int WednesdayDaysBack { get; set; }
        public int ThursdayDaysBack { get; set; }
        public int FridayDaysBack { get; set; }
        public int SaturdayDaysBack { get; set; }
        public int SundayDaysBack { get; set; }
        public bool MondayAfternoon { get; set; }
        public bool TuesdayAfternoon { get; set; }
        public bool WednesdayAfternoon { get; set; }
        public bool ThursdayAfternoon { get; set; }
        public bool FridayAfternoon { get; set; }
        public bool SaturdayAfternoon { get; set; }
        public bool SundayAfternoon { get; set; }
    }
}
