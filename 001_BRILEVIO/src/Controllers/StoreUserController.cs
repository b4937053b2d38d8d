/*
 * Inserts or updates an anvandare row from a posted StoreUser. It picks the target row in three
 * steps: by Id when Id is positive, otherwise by the WellaVexId and StoreId pair, otherwise it
 * adds a new row. Every string field is trimmed before it is stored, and a null stays null. Each
 * path calls SaveChanges once and returns its own status code.
 */
using BRILEVIO.Entities;
using BRILEVIO.Models;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace BRILEVIO.Controllers
{
    public class StoreUserController : ApiController
    {
        [Authorize]
        public HttpResponseMessage Post(StoreUser user)
        {
            // Invalid input is rejected before any database context is opened, and the 400
            // response carries no body.
            if (!ModelState.IsValid)
            {
                return Request.CreateResponse(HttpStatusCode.BadRequest);
            }

            using (var db = new FENNENOREntities())
            {
                // A positive Id means the caller names an existing row. If that row is missing the
                // result is 404 instead of falling through to the match or insert path, so posting
                // Id 7 when no row 7 exists creates nothing.
                if (user.Id > 0)
                {
                    var u = db.anvandare.Where(anv => anv.id == user.Id).FirstOrDefault();
                    if (u == null)
                    {
                        return Request.CreateResponse(HttpStatusCode.NotFound);
                    }
                    u.pckassaid = user.WellaVexId;
                    u.namn = user.FullName == null ? null : user.FullName.Trim();
                    u.butikregisterid = user.StoreId;
                    u.losenord = user.Password == null ? null : user.Password.Trim();
                    u.signatur = user.Signature == null ? null : user.Signature.Trim();
                    u.epost = user.Email == null ? null : user.Email.Trim();
                    u.kort = user.StaffCard == null ? null : user.StaffCard.Trim();
                    u.anvandarnamn = user.Username == null ? null : user.Username.Trim();
                    db.SaveChanges();
                    return Request.CreateResponse(HttpStatusCode.OK);
                }

                // When Id is zero or negative, a row with the same pckassaid and butikregisterid
                // is updated instead of a second one being added. If several rows match,
                // FirstOrDefault takes the first. For example, posting WellaVexId 12 for store 3
                // twice leaves one row, and the second call returns OK.
                var user1 = db.anvandare.Where(u => u.pckassaid == user.WellaVexId && u.butikregisterid == user.StoreId).FirstOrDefault();

                if (user1 != null)
                {
                    // butikregisterid and pckassaid are written back with the same values the row
                    // was just matched on, so they do not change.
                    user1.butikregisterid = user.StoreId;
                    user1.namn = user.FullName == null ? null : user.FullName.Trim();
                    user1.losenord = user.Password == null ? null : user.Password.Trim();
                    user1.pckassaid = user.WellaVexId;
                    user1.signatur = user.Signature == null ? null : user.Signature.Trim();
                    user1.epost = user.Email == null ? null : user.Email.Trim();
                    user1.kort = user.StaffCard == null ? null : user.StaffCard.Trim();
                    user1.anvandarnamn = user.Username == null ? null : user.Username.Trim();

                    db.SaveChanges();
                    return Request.CreateResponse(HttpStatusCode.OK);
                }

                // This is reached only when neither lookup found a row. The 201 response has no
                // body, so the new row's id is not returned to the caller.
                db.anvandare.Add(new anvandare()
                {
                    butikregisterid = user.StoreId,
                    namn = user.FullName == null ? null : user.FullName.Trim(),
                    losenord = user.Password == null ? null : user.Password.Trim(),
                    pckassaid = user.WellaVexId,
                    signatur = user.Signature == null ? null : user.Signature.Trim(),
                    epost = user.Email == null ? null : user.Email.Trim(),
                    kort = user.StaffCard == null ? null : user.StaffCard.Trim(),
                    anvandarnamn = user.Username == null ? null : user.Username.Trim(),
                });

                db.SaveChanges();
                return Request.CreateResponse(HttpStatusCode.Created);
            }

        }
    }
}
