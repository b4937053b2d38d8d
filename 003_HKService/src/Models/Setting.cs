namespace HKService.Models
{
    using System;

    /// <summary>
    /// The setting.
    /// </summary>
    public class Setting
    {
        /// <summary>
        /// Gets or sets the last update.
        /// </summary>
        public DateTime LastUpdate { get; set; }

        /// <summary>
        /// Gets or sets the api url.
        /// </summary>
        public string ApiUrl { get; set; }
    }
}
