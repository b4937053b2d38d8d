namespace BRILEVIO.Models
{
    /// <summary>
    /// HkLoginSettings class
    /// </summary>
    public class HkLoginSettings
    {
        /// <summary>
        /// Username
        /// </summary>
        public string UserName = "ApiClient";

        /// <summary>
        /// Password
        /// </summary>
        public string Password = "<API_CLIENT_PASSWORD>";
    }
}
