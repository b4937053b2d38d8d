/*
 * Handles booking-calendar user accounts over HTTP: sending a password-reset email, creating or
 * updating a user, and signing a user in with a forms-authentication cookie. Post treats an Id of
 * -1 as a request to create an account. It checks for clashes on username, customer number, phone
 * and email before inserting, then attaches earlier bookings with the same customer number to the
 * new account. Any other Id updates that user. Passwords pass through EncodePassword before they
 * are stored, and that method rebuilds the key, IV and cTripleDES instance in the controller's
 * fields on every call.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Security;

using BRILEVIO.Addons;
using BRILEVIO.Controllers.HelpClasses;
using BRILEVIO.Entities;
using BRILEVIO.Models;

using NPOI.Util;

namespace BRILEVIO.Controllers {
    public class BookingCalendarUsersController : ApiController {
        /// <summary>
        /// Cipher state used by EncodePassword and Authenticate; both assign these fields afresh on
        /// each call, so they hold nothing until one of those runs.
        /// </summary>
        private System.Text.UTF8Encoding _enc;

        private byte[] _key;

        private byte[] _iv;

        private cTripleDES _des;

        // POST api/bookingcalendarusers
        /// <summary>
        /// Skickar mail till användaren med länk för att återställa lösenordet
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public HttpResponseMessage SendMailForgotPassword(BookingCalendarUser user) {
            try
            {
                // A null user throws here, and the catch then logs the id as -1.
                var resetpasswordpage = user.ResetPasswordURL;

                // The reset page address comes from the caller's own request and is passed on
                // unchanged, with null as the second argument.
                EmailHelper.SendEmailResetPassword(user, null, resetpasswordpage);
                return Request.CreateResponse(HttpStatusCode.OK);
            }
            catch (Exception e)
            {
                var id = (user == null) ? -1 : user.Id;
                ErrorHelper.SaveExceptionToServer(string.Format("GetUserIdByEmail | UserID: {0}", id), e);
                return Request.CreateResponse(HttpStatusCode.InternalServerError);
            }
        }

        // POST api/bookingcalendarusers
        [Authorize]
        public HttpResponseMessage Post(BookingCalendarUser user)
        {
            try {
                using (var context = new FENNENOREntities()) {
                    // An Id of -1 marks a new account; every other value is taken as the id of an
                    // existing user to update.
                    if (user.Id == -1) {
                        var usernameInUse = context.bokningskalenderanvandare.FirstOrDefault(u => u.anvandarnamn == user.Username);
                        var emailInUse = context.bokningskalenderanvandare.FirstOrDefault(u => u.epost == user.Email);

                        // One query finds any account that shares the username, customer number,
                        // phone or email. The checks below then choose the message by testing the
                        // username first, then the customer number or phone, then the email.
                        var userInUse = context.bokningskalenderanvandare.FirstOrDefault(a => a.anvandarnamn == user.Username ||
                                                                                              a.kundnr == user.CustomerNo ||
                                                                                              a.telefonnummer == user.Telephone ||
                                                                                              a.epost == user.Email);

                        if (userInUse != null)
                        {
                            // Example: if only the email matches an existing account, the first
                            // two tests fail and the email message is returned with 409 Conflict.
                            if (userInUse.anvandarnamn == user.Username)
                                return Request.CreateResponse(HttpStatusCode.Conflict, string.Format("Cannot create user with username '{0}', username is already in use.", user.Username));
                            else if (userInUse.kundnr == user.CustomerNo || userInUse.telefonnummer == user.Telephone)
                                return Request.CreateResponse(HttpStatusCode.Conflict, string.Format("Cannot create user with cell phone number '{0}', number is already in use.", user.Telephone));
                            else if (userInUse.epost == user.Email)
                                return Request.CreateResponse(HttpStatusCode.Conflict, string.Format("Cannot create user with email '{0}', email is already in use.", user.Email));
                            else
                                return Request.CreateResponse(HttpStatusCode.Conflict, "User not created because of a conflict on the server.");
                        }
                        else
                        {
                            var anvandare = new bokningskalenderanvandare();

                            anvandare.anvandarnamn = user.Username;
                            anvandare.efternamn = user.Lastname;
                            anvandare.epost = user.Email;
                            anvandare.fornamn = user.Firstname;
                            // The customer number falls back to the phone number and then to an
                            // empty string: with no CustomerNo and Telephone 0701234567, the
                            // stored customer number is 0701234567.
                            anvandare.kundnr = user.CustomerNo ?? user.Telephone ?? "";
                            anvandare.losenord = EncodePassword(user.Password);
                            anvandare.telefonnummer = user.Telephone;
                            context.bokningskalenderanvandare.Add(anvandare);
                            // The insert is saved before bookings are linked, because the loop
                            // below copies anvandare.id and reads it after this save.
                            context.SaveChanges();

                            // Bookings made earlier under the same customer number are attached to
                            // the new account, and saved only when at least one exists.
                            var bokningar = context.bokningskalenderbokningar.Where(b => b.kundnr == anvandare.kundnr);
                            if (bokningar.Any())
                            {
                                foreach (var bokning in bokningar)
                                {
                                    bokning.anvandareid = anvandare.id;
                                }
                                context.SaveChanges();
                            }

                            return Request.CreateResponse(HttpStatusCode.Created, "User created");
                        }
                    }
                    else {
                        var userFromDb = context.bokningskalenderanvandare.Where(u => u.id == user.Id).FirstOrDefault();
                        if (userFromDb == null) {
                            var message = string.Format("User with id " + user.Id + " not found in database.");
                            var error = new HttpError(message);
                            return Request.CreateResponse(HttpStatusCode.NotFound, error);
                        }

                        // Updates change names, email, phone and password, but the username and
                        // customer number stay as stored.
                        userFromDb.efternamn = user.Lastname;
                        userFromDb.epost = user.Email;
                        userFromDb.fornamn = user.Firstname;
                        // An empty or missing password keeps the stored one, so clients can update
                        // profile fields without resending it.
                        userFromDb.losenord = !string.IsNullOrEmpty(user.Password) ? this.EncodePassword(user.Password) : userFromDb.losenord;
                        userFromDb.telefonnummer = user.Telephone;
                        context.SaveChanges();
                        return Request.CreateResponse(HttpStatusCode.NoContent, "User updated");
                    }
                }
            }
            catch (Exception e) {
                ErrorHelper.SaveExceptionToServer("Username: " + (user == null ? "N/A" : user.Username), e);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(e));
            }
        }

        public HttpResponseMessage Authenticate(string username, string password) {
            _enc = new System.Text.UTF8Encoding();
            _key = _enc.GetBytes("CHANGE_ME_24_BYTE_KEY___");
            _iv = new byte[] {
                0, 0, 0, 0, 
                0, 0, 0, 0
            };
            _des = new cTripleDES(_key, _iv);
            using (FENNENOREntities context = new FENNENOREntities()) {
                // Both the username and the password column must equal the arguments as given;
                // FirstOrDefault gives null when no row matches, which leads to 403.
                var _user = (from a in context.bokningskalenderanvandare where a.anvandarnamn == username && a.losenord == password select a).FirstOrDefault<bokningskalenderanvandare>();
                if (_user != null) {
                    // The second argument makes the cookie persistent across browser sessions.
                    FormsAuthentication.SetAuthCookie(username, true);
                    return new HttpResponseMessage(HttpStatusCode.OK);
                }
            }
            return new HttpResponseMessage(HttpStatusCode.Forbidden);
        }

        private string EncodePassword(string password)
        {
            _enc = new System.Text.UTF8Encoding();
            _key = _enc.GetBytes("CHANGE_ME_24_BYTE_KEY___");
            _iv = new byte[] {
                                     0, 0, 0, 0, 
                                     0, 0, 0, 0
                                 };
            _des = new cTripleDES(_key, _iv);
            // A new cTripleDES is built from the fixed key and IV on every call, and the string
            // its Encrypt returns is what Post stores in losenord.
            var encodedpassword = _des.Encrypt(password);
            return encodedpassword;
        }
    }
}
