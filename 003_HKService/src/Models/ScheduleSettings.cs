namespace HKService.Models
{
    /// <summary>
    /// The schedule settings.
    /// </summary>
    public class ScheduleSettings
    {
        /// <summary>
        /// Gets or sets the check.
        /// </summary>
        public int SendReciepts { get; set; }

        /// <summary>
        /// Gets or sets the check missing reciepts.
        /// </summary>
        public int MissingReciepts { get; set; }
    }
}
