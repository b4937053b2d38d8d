/*
 * Manages links between store suppliers and chain suppliers and reports how many chain suppliers
 * exist. LinkSupplier sets the chain supplier id on each listed store supplier row, and
 * UnlinkSupplier clears it. Both collect all changes on one context and write them with a single
 * SaveChanges, then answer 200. When the caught exception occurs, they log the input through
 * ErrorHelper and answer 400.
 */
using BRILEVIO.Controllers.HelpClasses;
using BRILEVIO.Entities;
using BRILEVIO.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace BRILEVIO.Controllers
{
    public class ChainSuppliersController : ApiController
    {
        [Authorize]
        public HttpResponseMessage GetCount()
        {
            using (var entities = new FENNENOREntities())
            {
                // Rows whose id is -1 are left out of the count.
                var count = entities.leverantorerregion.Where(c => c.id != -1).Count();
                return Request.CreateResponse(HttpStatusCode.OK, count);
            }
        }

        [Authorize]
        public HttpResponseMessage LinkSupplier(List<LinkSupplier> linkSuppliers)
        {
            try
            {
                using (FENNENOREntities ne = new FENNENOREntities())
                {
                    foreach (var supplier in linkSuppliers)
                    {
                        // A StoreSupplierId with no matching row is skipped without error, so
                        // unknown ids still yield 200.
                        leverantorerbutik leverantorerbutik = ne.leverantorerbutik.Where(lb => lb.id == supplier.StoreSupplierId).FirstOrDefault();
                        if (leverantorerbutik != null)
                            leverantorerbutik.leverantorerregionid = supplier.ChainSupplierId;
                    }

                    ne.SaveChanges();
                }

                return new HttpResponseMessage(HttpStatusCode.OK);
            }
            catch (Exception e)
            {
                // The posted pairs are joined with "| " into the log message, or "N/A" is used
                // when the list itself is null.
                var linkSupplierAsString = linkSuppliers != null
                    ? linkSuppliers.Select(i => i.ToString()).Aggregate((s1, s2) => s1 + "| " + s2)
                    : "N/A";
                ErrorHelper.SaveExceptionToServer("LinkSupplier - StoreSupplierIDs: " + linkSupplierAsString, e,
                    0);

                return new HttpResponseMessage(HttpStatusCode.BadRequest);
            }
        }

        [Authorize]
        public HttpResponseMessage UnlinkSupplier(List<int> storeSupplierIds)
        {
            try
            {
                using (FENNENOREntities ne = new FENNENOREntities())
                {
                    // Contains on the id list becomes a set filter in the database query, and ids
                    // with no row are simply not matched.
                    var storeSuppliers = ne.leverantorerbutik.Where(lb => storeSupplierIds.Contains(lb.id));
                    foreach (var storeSupplier in storeSuppliers)
                    {
                        storeSupplier.leverantorerregionid = null;
                    }

                    ne.SaveChanges();
                }
                return new HttpResponseMessage(HttpStatusCode.OK);
            }
            catch (InvalidOperationException e)
            {
                // Ids are logged in invariant culture, separated by commas, so [4, 7] becomes "4,
                // 7".
                var linkSupplierAsString = storeSupplierIds != null
                    ? storeSupplierIds.Select(i => i.ToString(CultureInfo.InvariantCulture)).Aggregate((s1, s2) => s1 + ", " + s2)
                    : "N/A";
                ErrorHelper.SaveExceptionToServer("UnlinkSupplier - StoreSupplierIDs: " + linkSupplierAsString, e,
                    0);

                return new HttpResponseMessage(HttpStatusCode.BadRequest);
            }
        }
    }
}
