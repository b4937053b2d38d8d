/*
 * Exposes an authenticated Web API endpoint that saves a report template into the `mallar` table
 * and links it to chain departments, suppliers, stores, store categories and regions. It looks up
 * the posted template by Id and takes one of two paths. If the row exists, it overwrites the
 * scalar fields and brings each of the five link collections in line with the posted id lists. If
 * it does not, it builds a new row with every posted link attached. Both paths look up each
 * related entity by id in the same context before calling SaveChanges once.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRILEVIO.Entities;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers
{
    /// <summary>
    /// Holds no state of its own; each call opens and disposes its own `FENNENOREntities` context.
    /// </summary>
    public class TemplateController : ApiController
    {
        /// <summary>
        /// Serves as an upsert: the HTTP status tells the caller whether the template was updated
        /// (200), left as it was (304) or created (201).
        /// </summary>
        [Authorize]
        public HttpResponseMessage Post(Template template)
        {
            // Rejects a body that failed model binding or validation with 400 before any database
            // work.
            if (!ModelState.IsValid)
                return Request.CreateResponse(HttpStatusCode.BadRequest);

            using (var db = new FENNENOREntities())
            {
                // Swaps each missing id list for an empty one so the diffing and the loops below
                // never hit null. On update, this means an omitted list removes every existing
                // link of that kind.
                template.ChainDepartmentIds = template.ChainDepartmentIds ?? new List<int>();
                template.ChainSupplierIds = template.ChainSupplierIds ?? new List<int>();
                template.RegionIds = template.RegionIds ?? new List<int>();
                template.StoreCategoryIds = template.StoreCategoryIds ?? new List<int>();
                template.StoreIds = template.StoreIds ?? new List<int>();

                // Goes to the update path only if the posted Id matches an existing row. Any other
                // Id, such as 0 for a new template, falls through to creation.
                var t = db.mallar.Where(m => m.id == template.Id).FirstOrDefault();
                if (t != null)
                {
                    t.namn = template.Name;
                    t.rullande = template.Rolling;
                    t.vecka = template.Week;
                    t.manad = template.Month;
                    t.kvartal = template.Quarter;
                    t.ar = template.Year;

                    #region Chains
                    // Here the "old" list holds the posted ids and the "new" list holds the ids
                    // linked now. Both are copied with ToList because the Except results are lazy
                    // and are enumerated while the navigation collection itself is being changed.
                    var oldChainDepartmentIds = template.ChainDepartmentIds.ToList();
                    var newChainDepartmentIds = t.varugrupperregion.Select(x => x.id).ToList();

                    // Except yields distinct values. With linked {1,2} and posted {2,3}, id 1 is
                    // deleted and id 3 is added, while 2 stays untouched. A posted id repeated
                    // twice is added only once.
                    var chainItemsToDelete = newChainDepartmentIds.Except(oldChainDepartmentIds);
                    var chainItemsToAdd = oldChainDepartmentIds.Except(newChainDepartmentIds);

                    foreach (var chainItemId in chainItemsToDelete)
                        t.varugrupperregion.Remove(db.varugrupperregion.First(x => x.id == chainItemId));

                    foreach (var chainDepartmentId in chainItemsToAdd)
                        t.varugrupperregion.Add(db.varugrupperregion.First(x => x.id == chainDepartmentId));
                    #endregion

                    #region Suppliers
                    // Diffs supplier links the same way as chain departments: remove what is
                    // linked but not posted, add what is posted but not linked.
                    var oldChainSupplierIds = template.ChainSupplierIds.ToList();
                    var newChainSupplierIds = t.leverantorerregion.Select(x => x.id).ToList();

                    var chainSuppliersToDelete = newChainSupplierIds.Except(oldChainSupplierIds);
                    var chainSuppliersToAdd = oldChainSupplierIds.Except(newChainSupplierIds);

                    foreach (var chainItemId in chainSuppliersToDelete)
                        t.leverantorerregion.Remove(db.leverantorerregion.First(x => x.id == chainItemId));

                    foreach (var chainDepartmentId in chainSuppliersToAdd)
                        t.leverantorerregion.Add(db.leverantorerregion.First(x => x.id == chainDepartmentId));
                    #endregion

                    #region Stores
                    // Stores, store categories and regions below follow the same diff-and-apply
                    // pattern.
                    var oldStoreIds = template.StoreIds.ToList();
                    var newStoreIds = t.butikregister.Select(x => x.id).ToList();

                    var storesToDelete = newStoreIds.Except(oldStoreIds);
                    var storesToAdd = oldStoreIds.Except(newStoreIds);

                    foreach (var chainItemId in storesToDelete)
                        t.butikregister.Remove(db.butikregister.First(x => x.id == chainItemId));

                    foreach (var chainDepartmentId in storesToAdd)
                        t.butikregister.Add(db.butikregister.First(x => x.id == chainDepartmentId));
                    #endregion

                    #region StoreCategories
                    var oldStoreCategoryIds = template.StoreCategoryIds.ToList();
                    var newStoreCategoryIds = t.butikskategorier.Select(x => x.id).ToList();

                    var storeCategoriesToDelete = newStoreCategoryIds.Except(oldStoreCategoryIds);
                    var storeCategoriesToAdd = oldStoreCategoryIds.Except(newStoreCategoryIds);

                    foreach (var chainItemId in storeCategoriesToDelete)
                        t.butikskategorier.Remove(db.butikskategorier.First(x => x.id == chainItemId));

                    foreach (var chainDepartmentId in storeCategoriesToAdd)
                        t.butikskategorier.Add(db.butikskategorier.First(x => x.id == chainDepartmentId));
                    #endregion

                    #region Regions
                    var oldRegionIds = template.RegionIds.ToList();
                    var newRegionIds = t.region.Select(x => x.id).ToList();

                    var regionsToDelete = newRegionIds.Except(oldRegionIds);
                    var regionsToAdd = oldRegionIds.Except(newRegionIds);

                    foreach (var chainItemId in regionsToDelete)
                        t.region.Remove(db.region.First(x => x.id == chainItemId));

                    foreach (var chainDepartmentId in regionsToAdd)
                        t.region.Add(db.region.First(x => x.id == chainDepartmentId));
                    #endregion

                    // SaveChanges reports how many entries it wrote. Reposting identical data
                    // writes nothing, so the count is 0 and the reply is 304 instead of 200.
                    var rowsAffectedCount = db.SaveChanges();
                    return rowsAffectedCount > 0 ? Request.CreateResponse(HttpStatusCode.OK) : Request.CreateResponse(HttpStatusCode.NotModified);
                }
                else
                {
                    #region New
                    // Copies the same scalar fields that the update path assigns.
                    var newTemplate = new mallar
                    {
                        namn = template.Name,
                        rullande = template.Rolling,
                        vecka = template.Week,
                        manad = template.Month,
                        kvartal = template.Quarter,
                        ar = template.Year,
                    };

                    #region Chains
                    // In the create path the posted ids are added in full with no diffing. An
                    // unknown id makes First throw, and the new template is never saved.
                    foreach (var chainItemId in template.ChainDepartmentIds)
                        newTemplate.varugrupperregion.Add(db.varugrupperregion.First(x => x.id == chainItemId));

                    foreach (var chainItemId in template.ChainSupplierIds)
                        newTemplate.leverantorerregion.Add(db.leverantorerregion.First(x => x.id == chainItemId));
                    #endregion

                    #region Stores
                    foreach (var chainItemId in template.RegionIds)
                        newTemplate.region.Add(db.region.First(x => x.id == chainItemId));

                    foreach (var chainItemId in template.StoreCategoryIds)
                        newTemplate.butikskategorier.Add(db.butikskategorier.First(x => x.id == chainItemId));

                    foreach (var chainItemId in template.StoreIds)
                        newTemplate.butikregister.Add(db.butikregister.First(x => x.id == chainItemId));
                    #endregion
                    // Adding the parent registers it with the context, which also inserts its
                    // collected links.
                    db.mallar.Add(newTemplate);
                    db.SaveChanges();

                    // Returns 201 with no body, so the caller does not receive the generated id.
                    return Request.CreateResponse(HttpStatusCode.Created);
                    #endregion
                }
            }
        }
    }
}
