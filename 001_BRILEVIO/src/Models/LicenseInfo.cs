/*
 * License data for one organisation number: how many stores it covers and a token.
 */
namespace BRILEVIO.Models
{
    public class LicenseInfo
    {
        public string OrgNumber { get; set; }
        public int LicenseCountStores { get; set; }
        public string Token { get; set; }
    }
}
