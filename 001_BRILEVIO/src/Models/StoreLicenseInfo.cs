/*
 * Organisation number and token pair, like LicenseInfo without the store count.
 */
namespace BRILEVIO.Models
{
    public class StoreLicenseInfo
    {
        public string OrgNumber { get; set; }
        public string Token { get; set; }
    }
}
