/*
 * Plain settings holder: two string properties, both null until assigned.
 */
namespace BRILEVIO.Models
{
    public class ServerSettings
    {
        public string WebDir { get; set; }
        public string LicenseKey { get; set; }
    }
}
