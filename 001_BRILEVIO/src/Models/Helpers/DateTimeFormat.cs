namespace BRILEVIO.Models.Helpers
{
    /// <summary>
    /// The date and time formats used when dates travel as text (statistics procedure, mails,
    /// till bookings).
    /// </summary>
    public static class DateTimeFormat
    {
        public const string DefaultDate = "yyyy-MM-dd";
        public const string DefaultTime = "HH:mm";
    }
}
