/*
 * Creates or updates price-file templates through PriceFileTemplateHelper and deletes them by
 * setting Borttagen, sharing one context held in a field for the controller instance's lifetime.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRILEVIO.Controllers.HelpClasses;
using BRILEVIO.Entities;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers 
{
    public class PriceFileTemplatesController : ApiController 
    {
        readonly FENNENOREntities _hk = new FENNENOREntities();

        [Authorize]
        public HttpResponseMessage Post(PriceFileTemplate template)
        {
            // The helper receives the shared context and returns the template id, which the 202
            // response wraps in a one-element array.
            var templateId = PriceFileTemplateHelper.SetPriceFileTemplate(_hk, template);

            return Request.CreateResponse(HttpStatusCode.Accepted, new[] { templateId });
        }

        [Authorize]
        public HttpResponseMessage Delete(int id)
        {
            var template = _hk.MallarPrisfiler.Where(t => t.id == id).FirstOrDefault();

            if (template != null)
            {
                // The row stays in the table; only the Borttagen flag is set.
                template.Borttagen = true;

                _hk.SaveChanges();

                return Request.CreateResponse(HttpStatusCode.NoContent);
            }

            return Request.CreateResponse(HttpStatusCode.NotFound);
        }
    }
}
