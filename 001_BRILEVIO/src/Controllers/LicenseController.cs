/*
 * Exposes an authorized GET endpoint that decrypts the supplied license key with a fixed key
 * string and returns the decrypted text with status 200.
 */
using System.Net;
using System.Net.Http;
using System.Web.Http;
using crypt;

namespace BRILEVIO.Controllers
{
    public class LicenseController : ApiController
    {
        private readonly Crypt _crypt = new Crypt();
        [Authorize]
        public HttpResponseMessage Get(string licensekey)
        {
            string resultat = _crypt.Decrypt(licensekey, "LICENSE_DECRYPTION_KEY_PLACEHOLDER");
            return Request.CreateResponse(HttpStatusCode.OK, resultat);
        }
    }
}
