/*
 * Authorized Web API endpoints for a store's missing invoice numbers. Each action hands its work
 * straight to MissingInvoicesHelper and wraps the result in an HTTP response.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRILEVIO.Controllers.HelpClasses;
using BRILEVIO.Entities;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers
{
    /// <summary>
    /// There is no class-level Authorize, so each action carries its own.
    /// </summary>
    public class MissingInvoicesController : ApiController
    {
        [Authorize]
        public HttpResponseMessage GetByStoreId(int storeid)
        {
            // The helper's list of numbers is returned as the body with status 200.
            List<int> result = MissingInvoicesHelper.GetByStoreId(storeid);
            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        [Authorize]
        public HttpResponseMessage SaveMissingInvoice(MissingInvoice missingInvoice) 
        {
            // The response is 200 with no body, whatever the save did, unless the helper throws.
            MissingInvoicesHelper.SaveMissingInvoice(missingInvoice);
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        [Authorize]
        public HttpResponseMessage GetMissingInvoices(int storeid)
        {
            return Request.CreateResponse(HttpStatusCode.OK, MissingInvoicesHelper.GetMissingInvoices(storeid));
        }

        [Authorize]
        public HttpResponseMessage GetMissingInvoicesCount(int storeid)
        {
            return Request.CreateResponse(HttpStatusCode.OK, MissingInvoicesHelper.GetMissingInvoicesCount(storeid));
        }

        [Authorize]
        public HttpResponseMessage RemoveMissingInvoices(int storeid, List<int> missingInvoiceNumbers) 
        {
            // Here the helper's return value is used as the HTTP status code, so the helper
            // decides whether the request succeeded.
            return Request.CreateResponse(MissingInvoicesHelper.RemoveMissingInvoices(storeid, missingInvoiceNumbers));
        }
    }
}
