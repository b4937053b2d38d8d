/*
 * Returns the highest receipt number recorded for one store, or 0 when there is none.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRILEVIO.Entities;

namespace BRILEVIO.Controllers
{
    [Authorize]
    public class LastRecieptController : ApiController
    {
        public HttpResponseMessage Get(int storeid)
        {
            using (FENNENOREntities hk = new FENNENOREntities())
            {
                // DefaultIfEmpty gives Max a default element when the store has no sales. Any
                // negative result is then raised to 0, so a maximum of -3 returns 0.
                int maxRecieptNo = hk.forsaljning.Where(nr => nr.butiksid == storeid).Select(nr => nr.kvittonr).DefaultIfEmpty().Max();

                if (maxRecieptNo < 0)
                {
                    maxRecieptNo = 0;
                }

                return Request.CreateResponse(HttpStatusCode.OK, maxRecieptNo);
            }
        }
    }
}
