/*
 * Builds, for each store the caller has rights to, the list of pick-list schedules attached to
 * that store plus the full list of pick-list templates for a selector. PostGetPickListSchedule
 * reads the template table once into a short list, queries the stores whose id is in the posted
 * store rights, and calls GetPickListSchedules per store to map its schedule rows. Every store
 * entry points at the same ShortPickLists list instance, and all results are copied into model
 * objects before the context is disposed.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRILEVIO.Entities;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers 
{
    public class PickListScheduleController : ApiController 
    {
        [Authorize]
        public HttpResponseMessage PostGetPickListSchedule(UserRightsPost userRightsPost)
        {
            using (var _hk = new FENNENOREntities())
            {
                var storeRights = userRightsPost.StoreRights;

                var mallarPlockListors = _hk.MallarPlockListor.Select(l => l);

                // The selector list starts with a placeholder entry whose Id is -1, so real
                // templates follow from index 1.
                var shortPickLists = new List<ShortPickList> {new ShortPickList {Id = -1, Name = "Välj..."}};

                foreach (var list in mallarPlockListors)
                {
                    shortPickLists.Add(new ShortPickList {Id = list.id, Name = list.mallnamn});
                }

                // Runs as an IN filter on the store ids; an empty rights collection matches no
                // stores and leads to the NotFound response below.
                var _stores = _hk.butikregister.Where(s => storeRights.Contains(s.id));

                if (_stores.Any())
                {
                    var storePickLists = new List<StorePickList>();

                    foreach (var store in _stores)
                    {
                        storePickLists.Add(
                            new StorePickList 
                            { 
                                StoreId = store.id, 
                                StoreName = store.namn, 
                                PickListSchedules = GetPickListSchedules(store), 
                                ShortPickLists = shortPickLists 
                            });
                    }

                    return Request.CreateResponse(HttpStatusCode.OK, storePickLists);
                }

                return Request.CreateResponse(HttpStatusCode.NotFound, "No stores exist in database");
            }
        }

        [Authorize]
        private List<PickListSchedule> GetPickListSchedules(butikregister store)
        {
            // Returns null, not an empty list, when the store has no schedule rows, so the client
            // sees PickListSchedules as null for such a store.
            if (store.PlockListorSchema != null && store.PlockListorSchema.Any())
            {
                var pickListSchedules = new List<PickListSchedule>();

                foreach (var pickListSchema in store.PlockListorSchema)
                {
                    // Standard is true only when StandardMall equals 1; any other value, such as 0
                    // or 2, gives false.
                    pickListSchedules.Add(
                        new PickListSchedule
                        {
                            EndDate = pickListSchema.SlutDatum,
                            ScheduleId = pickListSchema.id,
                            Standard = pickListSchema.StandardMall == 1,
                            StartDate = pickListSchema.StartDatum,
                            TemplateId = pickListSchema.MallId,
                            TemplateName = pickListSchema.MallarPlockListor.mallnamn
                        }
                    );
                }

                return pickListSchedules;
            }

            return null;
        }
    }
}
