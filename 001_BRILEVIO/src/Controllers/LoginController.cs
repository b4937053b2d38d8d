/*
 * Checks a user name and password against anvandarehk. When the user holds a right with modulid
 * 100, it issues a persistent forms authentication cookie and answers OK; in every other case it
 * answers Forbidden.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRILEVIO.Entities;
using System.Data.Entity;
using System.Web.Security;

namespace BRILEVIO.Controllers
{
    public class LoginController : ApiController
    {
        [AllowAnonymous]
        public HttpResponseMessage Get(string userName, string password)
        {
            using (FENNENOREntities hk = new FENNENOREntities())
            {
                // Include loads the user's rights in the same query, so the rights check below
                // needs no further database call.
                var user = hk.anvandarehk.Include(x => x.anvadarehkrattigheter).Where(u =>
                    u.anvandarnamn == userName && u.losenord == password).FirstOrDefault();

                if (user != null)
                {
                    var api = user.anvadarehkrattigheter.Where(x => x.modulid == 100).FirstOrDefault();
                    if (api != null) // Check if user has rights to use API
                    {
                        FormsAuthentication.SetAuthCookie(userName, true);
                        return new HttpResponseMessage(HttpStatusCode.OK);
                    }
                    else
                    {
                        // A known user without that right is logged with a null exception. The
                        // call then falls through to the same Forbidden answer as an unknown user
                        // or a wrong password.
                        HelpClasses.ErrorHelper.SaveExceptionToServer("LoginController | Get | Api was NULL for UserName: " + userName, null, 0);
                    }
                }
                return new HttpResponseMessage(HttpStatusCode.Forbidden);
            }
        }
    }
}
