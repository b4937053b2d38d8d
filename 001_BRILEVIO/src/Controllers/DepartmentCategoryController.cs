/*
 * Creates, updates and deletes varugruppskategorier rows, each linked to a set of
 * varugrupperregion rows. Post updates the category whose id matches the payload, renaming it and
 * syncing its links to ChainDepartmentIds by set difference. When no category matches, Post
 * creates a new one linked to the given ids. Delete removes a category by id. Both actions require
 * an authenticated caller, use their own FENNENOREntities context and save once at the end.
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
    public class DepartmentCategoryController : ApiController
    {
        /// <summary>
        /// Answers 200 after updating an existing category and 201 after creating one. An Id that
        /// matches no row, such as 0, always leads to creation.
        /// </summary>
        [Authorize]
        public HttpResponseMessage Post(BRILEVIO.Models.DepartmentCategory departmentCategory)
        {
            using (var hk = new FENNENOREntities())
            {
                // A missing list is treated as empty. On update, that unlinks every department
                // currently linked to the category.
                departmentCategory.ChainDepartmentIds = departmentCategory.ChainDepartmentIds ??
                                                        new List<int>();
                var existingDepartmentCategory = hk.varugruppskategorier.Where(b => b.id == departmentCategory.Id)
                                                   .FirstOrDefault();
                if (existingDepartmentCategory != null)
                {
                    existingDepartmentCategory.benamning = departmentCategory.Description;

                    var newChainDepartmentIds = departmentCategory.ChainDepartmentIds.ToList();
                    var oldAssociatedChainDepartmentIds =
                        existingDepartmentCategory.varugrupperregion.Select(x => x.id).ToList();

                    // The two differences give the links to drop and the links to add. For
                    // example, old {1, 2, 3} and new {2, 4} remove 1 and 3, add 4 and leave 2
                    // untouched.
                    var differenceFromAssociatedToNewChainDepartmentIds =
                        oldAssociatedChainDepartmentIds.Except(newChainDepartmentIds);

                    var differenceFromNewToAssociatedChainDepartmentIds =
                        newChainDepartmentIds.Except(oldAssociatedChainDepartmentIds);

                    foreach (var chainDepartmentId in differenceFromAssociatedToNewChainDepartmentIds)
                    {
                        // These ids come from the current links, so each lookup finds its row.
                        existingDepartmentCategory
                            .varugrupperregion
                            .Remove(
                                hk.varugrupperregion.First(
                                    x => x.id == chainDepartmentId));
                    }

                    foreach (var chainDepartmentId in differenceFromNewToAssociatedChainDepartmentIds)
                    {
                        // First throws InvalidOperationException for a new id with no
                        // varugrupperregion row, and nothing in this method catches it.
                        existingDepartmentCategory
                            .varugrupperregion
                            .Add(
                                hk.varugrupperregion.First(
                                    x => x.id == chainDepartmentId));
                    }

                    // A single SaveChanges persists both the new name and the link changes.
                    hk.SaveChanges();

                    return Request.CreateResponse(HttpStatusCode.OK);
                }

                var heroX = new BRILEVIO.Entities.varugruppskategorier()
                                {
                                    benamning = departmentCategory.Description,
                                };

                foreach (var chainDepartmentId in departmentCategory.ChainDepartmentIds)
                {
                    // Attach registers a stub carrying only the id, so the link is recorded
                    // without loading each department row from the database.
                    heroX.varugrupperregion.Add(hk.varugrupperregion.Attach(new varugrupperregion() {id = chainDepartmentId}));
                }

                hk.varugruppskategorier.Add(heroX);

                hk.SaveChanges();
                // Created is returned without a body or the new id.
                return Request.CreateResponse(HttpStatusCode.Created);
            }
        }

        [Authorize]
        public HttpResponseMessage Delete(long id)
        {
            using (var hk = new FENNENOREntities())
            {
                // An unknown id answers 404; otherwise the category is removed and the change is
                // saved.
                var category = hk.varugruppskategorier.Where(b => b.id == id).FirstOrDefault();
                if (category != null)
                {
                    hk.varugruppskategorier.Remove(category);
                    hk.SaveChanges();
                    return Request.CreateResponse(HttpStatusCode.OK);
                }
                else
                {
                    return Request.CreateResponse(HttpStatusCode.NotFound);
                }
            }
        }
    }
}
