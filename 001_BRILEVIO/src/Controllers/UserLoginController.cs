/*
 * Maps a user's entity rows to API models: store-access links, module privileges with their module
 * names, and one booking calendar resource. Each helper reads only what is passed in and returns a
 * new model or list. They differ on missing input: store access gives an empty list, rights give
 * null for a null sequence, and the resource gives null when absent or marked deleted.
 */
using BRILEVIO.Entities;
using BRILEVIO.Models;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using Util = BRILEVIO.Addons;
using Utilra = BRILEVIO.Addons;
using Module = BRILEVIO.Models.Module;

namespace BRILEVIO.Controllers
{
    public class UserLoginController : ApiController
    {
        /// <summary>
        /// Manage user's store access
        /// </summary>
        /// <param name="hk">HK DataModel/EntityContext</param>
        /// <param name="anvandarehk">Instance of anvandarehk</param>
        /// <returns>List of the user's store access</returns>
        private List<UserStoreAccess> GetStoreAccess(FENNENOREntities hk, anvandarehk anvandarehk)
        {
            // The result is never null: a null user or one with no store links yields an empty
            // list.
            var storeAccess = new List<UserStoreAccess>();

            if (anvandarehk != null && anvandarehk.anvandarehkbutik.Any())
            {
                foreach (var c in anvandarehk.anvandarehkbutik)
                {
                    storeAccess.Add(new UserStoreAccess { Id = c.id, StoreId = c.kundid, UserId = c.anvandarid });
                }
            }

            return storeAccess;
        }

        /// <summary>
        /// Gets User Rights
        /// </summary>
        /// <param name="anvadarehkrattigheter">ArrayList of  anvadarehkrattigheter from anvandarehk</param>
        /// <returns>List of UserPrivileges</returns>
        private List<UserPrivileges> GetUserRights(IEnumerable<anvadarehkrattigheter> anvadarehkrattigheter)
        {
            List<UserPrivileges> userRights;
            // A null sequence gives null, while an empty one gives an empty list.
            if (anvadarehkrattigheter != null)
            {
                userRights = new List<UserPrivileges>();
                foreach (var r in anvadarehkrattigheter)
                {
                    // The module name is read through r.moduler, so each rights row needs its
                    // module row.
                    userRights.Add(new UserPrivileges { Id = r.id, ModuleId = r.modulid, ModuleName = r.moduler.namn });
                }
            }
            else
            {
                userRights = null;
            }

            return userRights;
        }

        /// <summary>
        /// Maps DbContext bokningskalenderresurser to model BookingCalendarResource
        /// </summary>
        /// <param name="bokningskalenderresurser">Db Resource</param>
        /// <returns>Model BookingCalendarResource</returns>
        private BookingCalendarResource GetBookingCalendarResource(bokningskalenderresurser bokningskalenderresurser)
        {
            BookingCalendarResource resource = null;
            if (bokningskalenderresurser != null)
            {
                // The resource is mapped when borttagen is false or null; only true leaves the
                // result null. Example: borttagen null gives GetValueOrDefault false, so the
                // resource is returned.
                if (!bokningskalenderresurser.borttagen.GetValueOrDefault() ||
                    !bokningskalenderresurser.borttagen.HasValue)

                {
                    resource = new BookingCalendarResource
                    {
                        Id = bokningskalenderresurser.id,
                        FullName = bokningskalenderresurser.namn,
                        StoreId = bokningskalenderresurser.butiksid
                    };
                }
            }

            return resource;
        }
    }
}
