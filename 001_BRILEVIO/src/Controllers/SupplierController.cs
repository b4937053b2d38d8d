/*
 * Serves read and write endpoints over leverantorerbutik rows. Each action opens its own
 * FENNENOREntities context and disposes it before returning. The reads filter by store ids from
 * the request body and project rows into Supplier or LinkedUnlinkedSupplier. The write hands the
 * rows to SupplierHelper.SaveSuppliers and saves once afterwards.
 */
using BRILEVIO.Controllers.HelpClasses;
using BRILEVIO.Entities;
using BRILEVIO.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace BRILEVIO.Controllers
{
    public class SupplierController : ApiController
    {
        [Authorize]
        [HttpPost]
        public HttpResponseMessage GetUniqueNames(List<int> storeIds)
        {
            // A null body becomes an empty list, and the filter below treats an empty list as no
            // store restriction.
            storeIds = storeIds ?? new List<int>();

            using (var db = new FENNENOREntities())
            {
                // When the list is empty, the storeIds.Count == 0 test lets rows from every store
                // through. Grouping by namn gives one entry per distinct name, so the same name in
                // stores 1 and 2 yields a single Supplier.
                var names = db.leverantorerbutik
                    .Where(lb => storeIds.Count == 0 || storeIds.Contains(lb.butiksid.Value))
                    .GroupBy(lb => lb.namn)
                    .Select(grouped => new Supplier()
                    {
                        Name = grouped.Key,
                    })
                    .ToList();

                return Request.CreateResponse(HttpStatusCode.OK, names);
            }
        }

        [Authorize]
        public HttpResponseMessage PostSuppliers(IEnumerable<Supplier> suppliers)
        {
            using (var db = new FENNENOREntities())
            {
                // SaveSuppliers gets the open context, and its result is returned with 201. The
                // changes are stored only by the SaveChanges call that follows.
                var response = SupplierHelper.SaveSuppliers(db, suppliers);
                
                db.SaveChanges();

                return Request.CreateResponse(HttpStatusCode.Created, response);
            }
        }

        [Authorize]
        [HttpPost]
        public HttpResponseMessage GetUnlinked(UserRightsPost userRightsPost)
        {
            using (var db = new FENNENOREntities())
            {
                // Rows with a null leverantorerregionid count as unlinked. A null butiksid is
                // mapped to -1, so such a row passes only if StoreRights contains -1. Results are
                // sorted by namn, then by the store's kortnamn.
                var unlinkedRows = db.leverantorerbutik
                    .Where(lb => lb.leverantorerregionid == null && userRightsPost.StoreRights.Contains(lb.butiksid ?? -1))
                    .OrderBy(lb => lb.namn)
                    .ThenBy(lb => lb.butikregister.kortnamn)
                    .Select(lb => new LinkedUnlinkedSupplier() { StoreSupplierId = lb.id, StoreSupplierName = lb.namn, StoreName = lb.butikregister.kortnamn })
                    .ToList();

                return Request.CreateResponse(HttpStatusCode.OK, unlinkedRows);
            }
        }

        [Authorize]
        [HttpPost]
        public HttpResponseMessage GetLinked(UserRightsPost userRightsPost)
        {
            using (var db = new FENNENOREntities())
            {
                // This uses the same store filter as GetUnlinked with the link test inverted. The
                // chain supplier id and name are read from the linked leverantorerregion row.
                var linkedRows = db.leverantorerbutik
                    .Where(lb => lb.leverantorerregionid != null && userRightsPost.StoreRights.Contains(lb.butiksid ?? -1))
                    .OrderBy(lb => lb.namn)
                    .ThenBy(lb => lb.butikregister.kortnamn)
                    .Select(lb => new LinkedUnlinkedSupplier() { StoreSupplierId = lb.id, StoreSupplierName = lb.namn, ChainSupplierId = lb.leverantorerregion.id, ChainSupplierName = lb.leverantorerregion.namn, StoreName = lb.butikregister.kortnamn })
                    .ToList();

                return Request.CreateResponse(HttpStatusCode.OK, linkedRows);
            }
        }
    }
}
