namespace BRILEVIO.Models
{
    /// <summary>
    /// A store's booking-calendar settings as the Store model carries them. No code reads or
    /// fills any of its values, so it holds none.
    /// </summary>
    public class BookingCalendarStoreSettings
    {
    }
}
