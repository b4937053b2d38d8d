/*
 * Handles authorized Web API calls that change discount groups and track which stores have fetched
 * them, and each action opens its own FENNENOREntities context and disposes it on return. Post and
 * Delete change a group, ConfirmGot stamps hamtad on one group-store mapping, and GetForStore
 * lists the groups whose mapping for that store has no stamp. Delete clears every stamp on the
 * group's mappings, so GetForStore serves a soft-deleted group again to each of its stores until
 * that store calls ConfirmGot.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;

using BRILEVIO.Controllers.HelpClasses;
using BRILEVIO.Entities;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers
{
    /// <summary>
    /// Saves and soft-deletes discount groups and records when a store has fetched one.
    /// </summary>
    public class DiscountGroupsController : ApiController
    {
        /// <summary>
        /// Creates the group when its id is unknown, else updates it, with its stores and items.
        /// </summary>
        [Authorize]
        public HttpResponseMessage Post(DiscountGroup discountGroup)
        {
            using (FENNENOREntities context = new FENNENOREntities())
            {
                // The lookup picks the branch, not the sign of the id: an Id of 0 and an id with
                // no row both lead to an insert.
                var existing = context.rabattgrupper.Where(d => d.id == discountGroup.Id).FirstOrDefault();
                if (existing != null)
                {
                    // DiscountGroupHelper maps the model onto the tracked entity, and nothing is
                    // written until SaveChanges.
                    DiscountGroupHelper.UpdateRabattgrupper(context, existing, discountGroup);
                    context.SaveChanges();
                    return Request.CreateResponse(HttpStatusCode.OK);
                }
                // The 201 response has no body, so the caller does not get the new id back from
                // it.
                context.rabattgrupper.Add(DiscountGroupHelper.GetRabattgrupper(context, discountGroup));
                context.SaveChanges();
                return Request.CreateResponse(HttpStatusCode.Created);
            }
        }

        /// <summary>
        /// Soft delete: the row stays with borttagen set, and deleting the same id a second time
        /// succeeds again with 200.
        /// </summary>
        [Authorize]
        public HttpResponseMessage Delete(int id)
        {
            using (FENNENOREntities context = new FENNENOREntities())
            {
                var discountGroupRegister = context.rabattgrupper.Where(d => d.id == id).FirstOrDefault();
                if (discountGroupRegister == null)
                {
                    return Request.CreateResponse(HttpStatusCode.NotFound);
                }
                discountGroupRegister.borttagen = true;
                // Clearing hamtad on every store mapping marks the group as unfetched, which is
                // the condition GetForStore filters on.
                foreach(rabattgrupper_butikregister subEntity in discountGroupRegister.rabattgrupper_butikregister)
                {
                    subEntity.hamtad = null;
                }
                context.SaveChanges();
                return Request.CreateResponse(HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Keyed on the pair of group id and storeId; a repeated call overwrites the earlier UTC
        /// stamp.
        /// </summary>
        [HttpGet]
        [Authorize]
        public HttpResponseMessage ConfirmGot(int id, int storeId)
        {
            using (FENNENOREntities context = new FENNENOREntities())
            {
                var discountGroupRegisterMapping = context.rabattgrupper_butikregister.Where(r => r.rabattgrupperid == id && r.butikregisterid == storeId).FirstOrDefault();
                if (discountGroupRegisterMapping == null)
                {
                    return Request.CreateResponse(HttpStatusCode.NotFound);
                }
                discountGroupRegisterMapping.hamtad = DateTime.UtcNow;
                context.SaveChanges();
                return Request.CreateResponse(HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// The discount groups of a store that the store has not fetched yet, deleted ones
        /// included, with the department names of the store's region.
        /// </summary>
        [HttpGet]
        [Authorize]
        public HttpResponseMessage GetForStore(int storeId)
        {
            using (FENNENOREntities context = new FENNENOREntities())
            {
                // An unknown store gives 404 rather than an empty list, and its regionid feeds the
                // helper below.
                var store = context.butikregister.Where(s => s.id == storeId).FirstOrDefault();
                if (store == null)
                {
                    return Request.CreateResponse(HttpStatusCode.NotFound);
                }
                // ToList runs the query first, so the helper call in the Select below runs in
                // memory, where LINQ to Entities does not need to translate it.
                var discountGroups = context.rabattgrupper
                    .Where(d => d.rabattgrupper_butikregister.Any(r => r.butikregisterid == storeId && r.hamtad == null))
                    .ToList();
                return Request.CreateResponse(HttpStatusCode.OK, discountGroups.Select(d => DiscountGroupHelper.GetDiscountGroupForStore(d, store.regionid)).ToList());
            }
        }
    }
}
