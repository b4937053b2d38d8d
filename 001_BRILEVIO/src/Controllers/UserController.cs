/*
 * Updates, creates, soft-deletes and changes the currency of users in the anvandarehk table; each
 * action opens its own context, makes its changes, saves once and answers with a status code only.
 * Put overwrites the profile fields and replaces the user's privilege and store-access links, and
 * the calendar-resource links when a resource id is sent. UpdateInformation inserts a new user
 * when the id is not found and otherwise updates a few fields, passing any given password through
 * EncodePassword. Delete sets borttagen to 1 instead of removing the row; Put and Delete skip rows
 * so marked, while UpdateInformation and ChangeBaseCurrency match any row with the id.
 */
using BRILEVIO.Models;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Util = BRILEVIO.Addons;
using BRILEVIO.Entities;

namespace BRILEVIO.Controllers
{
    /// <summary>
    /// REST Api to modify Users 
    /// </summary>
    public class UserController : ApiController
    {
        /// <summary>
        /// Updates User information
        /// </summary>
        /// <param name="user">JSON Content of User properties</param>
        /// <returns>200 (OK)</returns>
        [Authorize]
        public HttpResponseMessage Put(User user)
        {
            using (BRILEVIO.Entities.FENNENOREntities hk = new BRILEVIO.Entities.FENNENOREntities())
            {
              
                // Only a user not marked deleted (borttagen 0) is updated; otherwise 404 is
                // returned before anything is changed or saved.
                var entity = hk.anvandarehk.Where(a =>  a.id == user.Id && a.borttagen == 0).FirstOrDefault();

                if (entity == null)
                {
                    return Request.CreateResponse(HttpStatusCode.NotFound);
                }

                entity.fornamn = user.FirstName;
                entity.anvandarnamn = user.UserName;
                entity.efternamn = user.LastName;
                entity.epost = user.Email;
                entity.losenord = user.Password;
                entity.kedjeid = user.ChainId;
                entity.valutorid = user.CurrencyId;

                // Remove all previous privileges
                foreach (var ar in entity.anvadarehkrattigheter.ToList())
                {
                    // Removing through the DbSet marks each old link row for deletion at
                    // SaveChanges; the loop runs over a ToList copy so the navigation collection
                    // may change while it is being walked.
                    hk.anvadarehkrattigheter.Remove(ar);
                }

                // Add new privileges
                if (user.Privileges != null)
                {
                    // One new link row is added per entry, so duplicate module ids in the body
                    // give duplicate rows. With Privileges null the user ends up with no
                    // privileges, because the old ones are already removed. Example: modules 3 and
                    // 7 sent give exactly two rows.
                    foreach (BRILEVIO.Models.UserPrivileges priv in user.Privileges)
                    {
                        var ar = new anvadarehkrattigheter
                        {
                            modulid = priv.ModuleId,
                            anvandarid = entity.id
                        };
                        entity.anvadarehkrattigheter.Add(ar);
                    }
                }

                // Remove all previous store access
                foreach (var ar in entity.anvandarehkbutik.ToList())
                {
                    // Store access is replaced in the same way: all old links are marked for
                    // deletion, then one row is added per StoreAccess entry; with StoreAccess null
                    // none remain.
                    hk.anvandarehkbutik.Remove(ar);
                }

                // Add new store access
                if (user.StoreAccess != null)
                {
                    foreach (BRILEVIO.Models.UserStoreAccess acess in user.StoreAccess)
                    {
                        var ar = new anvandarehkbutik
                        {
                            kundid = acess.StoreId,
                            anvandarid = entity.id
                        };
                        entity.anvandarehkbutik.Add(ar);
                    }
                }

                // Calendar settings
                if (user.BookingCalendarResource != null && user.BookingCalendarResource.Id != 0)
                {
                    // Remove all resourceId:s in user
                    foreach (var res in entity.bokningskalenderresurser.ToList())
                    {
                        // Links here are removed from the user's collection, not through a DbSet
                        // as privileges and store access are. A missing resource or one with Id 0
                        // skips this whole block and leaves the existing links.
                        entity.bokningskalenderresurser.Remove(res);
                    }

                    // Add new one if found
                    var resource = hk.bokningskalenderresurser.Where(r => r.id == user.BookingCalendarResource.Id).FirstOrDefault();
                    // When no resource has the sent id, the old links are still gone and the user
                    // is left with none.
                    if (resource != null)
                    {
                        entity.bokningskalenderresurser.Add(resource);
                    }
                }

                // Save
                hk.SaveChanges();

                return Request.CreateResponse(HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Matches the user by id alone, including rows marked deleted, and either inserts or
        /// updates.
        /// </summary>
        [Authorize]
        public HttpResponseMessage UpdateInformation(User user)
        {
            using (BRILEVIO.Entities.FENNENOREntities hk = new FENNENOREntities())
            {
                var entity = hk.anvandarehk.Where(a => a.id == user.Id).FirstOrDefault();

                if (entity == null)
                {
                    // Add user if not exist
                    var newUser = new anvandarehk
                    {
                        kedjeid = 1, 
                        anvandarnamn = user.UserName,
                        epost = user.Email,
                        fornamn = user.FirstName,
                        efternamn = user.LastName,
                        losenord = EncodePassword(user.Password),
                        valutorid = user.CurrencyId
                    };

                    // The new row gets kedjeid 1, an encoded password and no id from the body; 201
                    // Created is returned after saving.
                    hk.anvandarehk.Add(newUser);
                    hk.SaveChanges();
                    return Request.CreateResponse(HttpStatusCode.Created);
                }
                else
                {
                    // On update the user name and kedjeid are left as they are.
                    entity.epost = user.Email;
                    entity.fornamn = user.FirstName;
                    entity.efternamn = user.LastName;
                    // A null or empty password keeps the stored value; any other value is encoded
                    // before it is stored.
                    entity.losenord = !string.IsNullOrEmpty(user.Password) ? EncodePassword(user.Password) : entity.losenord;
                    entity.valutorid = user.CurrencyId;

                    hk.SaveChanges();
                    return Request.CreateResponse(HttpStatusCode.OK);
                }
            }
        }

        /// <summary>
        /// Encodes the password
        /// </summary>
        /// <param name="password">Password</param>
        /// <returns>Return encoded password(TripleDES)</returns>
        private string EncodePassword(string password)
        {
            // The key is the UTF-8 bytes of a fixed string and the vector a fixed 8-byte array;
            // both go to cTripleDES, and its Encrypt result is returned unchanged.
            System.Text.UTF8Encoding objUtf8Encoding = new System.Text.UTF8Encoding();
            byte[] Key = objUtf8Encoding.GetBytes("REPLACE_WITH_24_CHAR_KEY");
            byte[] Vector = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 };
            Util.cTripleDES objCrypt3DES = new Util.cTripleDES(Key, Vector);
            string r_strCrypt2String = objCrypt3DES.Encrypt(password);
            return r_strCrypt2String;

        }

        /// <summary>
        /// Delete HK User
        /// </summary>
        /// <param name="chainid">with chainid (not in use)</param>
        /// <param name="userid">with given userId</param>
        /// <returns>200 (OK)</returns>
        [Authorize]
        public HttpResponseMessage Delete(int chainid, int userid)
        {
            using (BRILEVIO.Entities.FENNENOREntities hk = new BRILEVIO.Entities.FENNENOREntities())
            {
                // chainid plays no part in the lookup; a user already marked deleted gives 404, so
                // repeating a delete does not return 200.
                var user = hk.anvandarehk.Where(u =>  u.id == userid && u.borttagen == 0).FirstOrDefault();

                if (user == null)
                {
                    return Request.CreateResponse(HttpStatusCode.NotFound);
                }

                user.borttagen = 1; // mark as deleted

                hk.SaveChanges();

                return Request.CreateResponse(HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Update user's currency id.
        /// </summary>
        /// <param name="userId">User id.</param>
        /// <param name="currencyId">The base currency id.</param>
        /// <returns>200 (OK)</returns>
        [HttpGet]
        [Authorize]
        public HttpResponseMessage ChangeBaseCurrency(int userId, int currencyId)
        {
            using (BRILEVIO.Entities.FENNENOREntities hk = new BRILEVIO.Entities.FENNENOREntities())
            {
                // Any row with the id is updated, including one marked deleted; HttpGet lets this
                // change be made through a GET request.
                var user = hk.anvandarehk.Where(u => u.id == userId).FirstOrDefault();

                if (user == null)
                {
                    return Request.CreateResponse(HttpStatusCode.NotFound);
                }

                user.valutorid = currencyId;

                hk.SaveChanges();

                return Request.CreateResponse(HttpStatusCode.OK);
            }
        }
    }
}
