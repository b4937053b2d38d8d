/*
 * Serves chain departments (varugrupperregion rows) as ChainDepartment models, and links or
 * unlinks store departments (varugrupperbutik rows) by setting or clearing each store row's
 * varugrupperregionid. The read actions convert each entity through
 * ChainDepartmentHelper.GetChainDepartment while the context is still open. The write actions load
 * the matching store rows, change the link column in memory and commit every change with one
 * SaveChanges. Exceptions caught in the write actions are logged through
 * ErrorHelper.SaveExceptionToServer together with the ids involved, and the caller gets 400.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers
{
    using BRILEVIO.Entities;
    using BRILEVIO.Controllers.HelpClasses;

    public class ChainDepartmentsController : ApiController
    {
        // GET api/ChainDepartments
        [Authorize]
        public HttpResponseMessage Get()
        {
            using (var db = new FENNENOREntities())
            {
                // The Include calls load department names, VAT links with their moms rows, and the
                // region in the same query as each department, so these are already present when
                // the helper builds each model.
                var chainDepartments = from x in db.varugrupperregion.Include(x => x.BenamningVarugrupperRegion)
                                                                    .Include(x => x.varugrupperregionmoms)
                                                                    .Include(x => x.region)
                                                                    .Include(x => x.varugrupperregionmoms.Select(y => y.moms))
                                       select x;

                // Any runs its own query before the loop enumerates the results, so an empty table
                // gives 404 with a message rather than an empty list.
                if (chainDepartments.Any())
                {
                    var chainDepartmentList = new List<ChainDepartment>();

                    foreach (var chainDepartment in chainDepartments)
                    {
                        chainDepartmentList.Add(ChainDepartmentHelper.GetChainDepartment(chainDepartment));
                    }

                    return this.Request.CreateResponse(HttpStatusCode.OK, chainDepartmentList);
                }

                return this.Request.CreateResponse(HttpStatusCode.NotFound, "No ChainDepartments exists in the database");
            }
        }

        // GET api/ChainDepartments
        [Authorize]
        public HttpResponseMessage Get(int id)
        {
            using (var db = new FENNENOREntities())
            {
                // This lookup has no Include calls, unlike the list action, and the helper is
                // still called while the context is open.
                var chainDepartment = db.varugrupperregion.Where(c => c.id == id).FirstOrDefault();

                if (chainDepartment != null)
                {
                    return this.Request.CreateResponse(HttpStatusCode.OK, ChainDepartmentHelper.GetChainDepartment(chainDepartment));
                }
            }

            // Reached only when no row has the given id, and by this point the context has already
            // been disposed.
            return this.Request.CreateResponse(HttpStatusCode.NotFound, "Given Chaindepartment does not exist in the database");
        }

        // POST api/ChainDepartments/LinkDepartments/1,2,3
        [Authorize]
        public HttpResponseMessage LinkDepartments(List<int> storeDepartmentIds)
        {
            // One list carries both kinds of id: the last element is the chain department and the
            // others are store departments. Example: 1,2,3 links store departments 1 and 2 to
            // chain department 3.
            int chainDepartmentId = storeDepartmentIds.Last();
            // Removing the chain id changes the bound list itself, so both the query and the error
            // log below see only store department ids.
            storeDepartmentIds.RemoveAt(storeDepartmentIds.Count - 1);

            try
            {
                using (var db = new FENNENOREntities())
                {
                    // Ids with no matching row are skipped without error, and the query runs only
                    // when the loop enumerates it.
                    var storeDepartments = db.varugrupperbutik.Where(vb => storeDepartmentIds.Contains(vb.id));

                    foreach (var storeDepartment in storeDepartments)
                    {
                        storeDepartment.varugrupperregionid = chainDepartmentId;
                    }

                    db.SaveChanges();
                }

                return new HttpResponseMessage(HttpStatusCode.OK);
            }
            catch (InvalidOperationException error)
            {
                ErrorHelper.SaveExceptionToServer("StoreDepartmentIDs: " + (storeDepartmentIds != null ? storeDepartmentIds.Select(i => i.ToString(CultureInfo.InvariantCulture)).Aggregate((s1, s2) => s1 + ", " + s2) : "N/A"), error);
                return new HttpResponseMessage(HttpStatusCode.BadRequest);
            }
        }

        // POST api/ChainDepartments/LinkDepartmentsSlickGrid
        [Authorize]
        public HttpResponseMessage LinkDepartmentsSlickGrid(List<LinkDepartments> linkDepartments)
        {
            try
            {
                using (var db = new FENNENOREntities())
                {
                    // Each pair is looked up with its own query, and a store department id with no
                    // row is skipped. All changes are then committed together by the single
                    // SaveChanges after the loop.
                    foreach (LinkDepartments department in linkDepartments)
                    {
                        var storeDepartment = db.varugrupperbutik.Where(vgb => department.StoreDepartmentId == vgb.id).FirstOrDefault();
                        if (storeDepartment != null)
                        {
                            storeDepartment.varugrupperregionid = department.ChainDepartmentId;
                        }
                    }

                    db.SaveChanges();
                }

                return new HttpResponseMessage(HttpStatusCode.OK);
            }
            catch (Exception error)
            {
                // Unlike the other write actions, this one catches every exception type. The log
                // joins each item's ToString with "| ".
                ErrorHelper.SaveExceptionToServer("StoreDepartmentIDs: " + (linkDepartments != null ? linkDepartments.Select(i => i.ToString()).Aggregate((s1, s2) => s1 + "| " + s2) : "N/A"), error);
                return new HttpResponseMessage(HttpStatusCode.BadRequest);
            }
        }

        // POST api/ChainDepartments/UnlinkDepartments/1,2,3
        [Authorize]
        public HttpResponseMessage UnlinkDepartments(List<int> storeDepartmentIds)
        {
            try
            {
                using (var db = new FENNENOREntities())
                {
                    // Uses the same batch lookup as LinkDepartments, but this list holds only
                    // store department ids, with no chain id at the end.
                    var storeDepartments = db.varugrupperbutik.Where(vb => storeDepartmentIds.Contains(vb.id));

                    foreach (var storeDepartment in storeDepartments)
                    {
                        // Setting the link column to null detaches the store department from its
                        // chain department without deleting either row.
                        storeDepartment.varugrupperregionid = null;
                    }

                    db.SaveChanges();
                }

                return new HttpResponseMessage(HttpStatusCode.OK);
            }
            catch (InvalidOperationException error)
            {
                ErrorHelper.SaveExceptionToServer("StoreDepartmentIDs: " + (storeDepartmentIds != null ? storeDepartmentIds.Select(i => i.ToString(CultureInfo.InvariantCulture)).Aggregate((s1, s2) => s1 + ", " + s2) : "N/A"), error);
                return new HttpResponseMessage(HttpStatusCode.BadRequest);
            }
        }
    }
}
