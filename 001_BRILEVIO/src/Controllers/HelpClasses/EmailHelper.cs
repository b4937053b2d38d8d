/*
 * Sends SMTP e-mail for a booking calendar: a test message to a resource's own address, booking
 * notices to customers, and password-reset links. SendTestEmailResource runs on the calling thread
 * and rethrows after logging. SendEmailBooking and SendEmailResetPassword each start a new thread
 * that runs the matching Thread method and return at once. Each thread method builds a
 * MailMessage, then an SmtpClient, then sends; the first two stages log through
 * ErrorHelper.SaveExceptionToServer and return on error, the send is retried once, and an outer
 * catch keeps any error inside the thread. Stored SMTP passwords go through cTripleDES.Decrypt
 * with the same key and IV in both places that read them.
 */
using BRILEVIO.Addons;
using BRILEVIO.Entities;
using BRILEVIO.Enums;
using BRILEVIO.Models;
using BRILEVIO.Models.Helpers;
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Threading;

namespace BRILEVIO.Controllers.HelpClasses
{
    /// <summary>
    /// Holds only static methods and keeps no state between calls.
    /// </summary>
    public class EmailHelper
    {
        /// <summary>
        /// Sends one plain-text message from the resource's address to that same address, so a
        /// working server and working credentials show up as mail in that inbox. It does nothing
        /// when resource, Email or EmailSmtpServer is missing.
        /// </summary>
        public static void SendTestEmailResource(BookingCalendarResource resource)
        {
            try
            {
                if (resource != null && !string.IsNullOrWhiteSpace(resource.Email) &&
                    !string.IsNullOrWhiteSpace(resource.EmailSmtpServer))
                {
                    // Message
                    var message = new MailMessage();
                    message.From = new MailAddress(resource.Email, "Web Office");
                    message.To.Add(new MailAddress(resource.Email));

                    // A new GUID for each send gives every mail its own Message-Id.
                    message.Headers.Add("Message-Id",
                        string.Format("<{0}@{1}>", Guid.NewGuid().ToString(), "portal-one.example"));

                    message.Subject = "Mail from Web Office";

                    message.Body = string.Format("{0}This is your requested test mail from Web Office.",
                        Environment.NewLine);

                    var smtpServer = resource.EmailSmtpServer;
                    // -1 stands for no stored port and selects the constructor without a port, so
                    // SmtpClient's own default applies.
                    var smtpPort = resource.EmailSmtpPort ?? -1;

                    var smtpClient = smtpPort != -1 ? new SmtpClient(smtpServer, smtpPort) : new SmtpClient(smtpServer);

                    var username = resource.EmailSmtpUsername;
                    var password = resource.EmailSmtpPassword;

                    // Use username and password
                    if (!string.IsNullOrWhiteSpace(username) && !string.IsNullOrWhiteSpace(password))
                    {
                        // Hide password
                        if (password == "**********")
                        {
                            // A password equal to the mask is only the placeholder shown in the
                            // form. The stored encrypted value of the resource row with the same
                            // Id is therefore read and decrypted instead.
                            using (var hk = new FENNENOREntities())
                            {
                                var resourceEntity =
                                    hk.bokningskalenderresurser.Where(r => r.id == resource.Id).FirstOrDefault();
                                if (resourceEntity != null)
                                {
                                    var objUTF8 = new UTF8Encoding();
                                    var arrkey = objUTF8.GetBytes("REPLACE_WITH_24_BYTE_KEY");
                                    var arriv = new byte[] {0, 0, 0, 0, 0, 0, 0, 0};
                                    var objcTripleDES = new cTripleDES(arrkey, arriv);
                                    var lscryptpass = resourceEntity.emailsmtplosen;
                                    var regpassword = objcTripleDES.Decrypt(lscryptpass);
                                    password = regpassword;
                                }
                                else
                                {
                                    // With no matching row, the credentials are still set, with an
                                    // empty password.
                                    password = "";
                                }
                            }
                        }

                        smtpClient.UseDefaultCredentials = false;
                        smtpClient.Credentials = new NetworkCredential(username, password);
                    }
                        // Default credentials
                    else
                    {
                        // What UseDefaultCredentials = true sets; Mono's SmtpClient refuses that setter.
                        smtpClient.Credentials = CredentialCache.DefaultNetworkCredentials;
                    }

                    // SSL
                    smtpClient.EnableSsl = resource.EmailSmtpEnableSSL;

                    // Send mail
                    smtpClient.Send(message);
                }
            }
            catch (Exception ex)
            {
                // The error is logged under the resource's StoreId, or 0 without a resource, and
                // then rethrown so the caller sees it. The booking and reset methods only log
                // their errors.
                ErrorHelper.SaveExceptionToServer("EmailHelper.SendTestEmailResource", ex, resource != null ? resource.StoreId : 0);
				throw;
            }
        }

        /// <summary>
        ///  Sends the booking e-mail in a new thread
        /// </summary>
        public static void SendEmailBooking(bokningskalenderresurser resurs, BookingCalendarBooking booking,
            bokningskalenderanvandare bookingUser, BookingEmailType emailType)
        {
            try
            {
                // The thread is started and not awaited, so this method returns before the mail is
                // sent. The catch here covers only creating and starting the thread; errors while
                // sending are handled inside SendEmailBookingThread.
                var thread = new Thread(() => SendEmailBookingThread(resurs, booking, bookingUser, emailType));
                thread.Start();
            }
            catch (Exception ex)
            {
                ErrorHelper.SaveExceptionToServer(@"Booking-SendEmail | Threading " );
            }
        }

        /// <summary>
        /// Needs the resource's address and SMTP server, then customer details, then the customer's
        /// e-mail, and logs and returns at the first one that is missing. The message, client and
        /// send stages that follow each have their own catch with a stage-specific log text.
        /// </summary>
        public static void SendEmailBookingThread(bokningskalenderresurser resurs, BookingCalendarBooking booking,
            bokningskalenderanvandare bookingUser, BookingEmailType emailType)
        {
            try
            {
                if (resurs != null && !string.IsNullOrWhiteSpace(resurs.emailadress) &&
                    !string.IsNullOrWhiteSpace(resurs.emailsmtpserver))
                {

                    string customerFirstname = "";
                    string customerSurname = "";
                    string customerNumber = "";
                    string customerPhone = "";
                    string customerEmail = "";

                    string bokDate = "";
                    string bokTime = "";
                    string bokservices = "";

                    // Customer details come from booking.User when it is present, and otherwise
                    // from bookingUser.
                    if (booking != null && booking.User != null)
                    {
                        customerFirstname = booking.User.Firstname;
                        customerSurname = booking.User.Lastname;
                        customerNumber = booking.User.CustomerNo;
                        customerPhone = booking.User.Telephone;
                        customerEmail = booking.User.Email;
                    }
                    else if (bookingUser != null)
                    {
                        customerFirstname = bookingUser.fornamn;
                        customerSurname = bookingUser.efternamn;
                        customerNumber = bookingUser.kundnr;
                        customerPhone = bookingUser.telefonnummer;
                        customerEmail = bookingUser.epost;
                    }
                    else
                    {
                        var errorMessage = "Booking-SendEmail: ";

                        // Records which sources were null. With no booking and no bookingUser, the
                        // text ends as "booking is null. | bookingUser is null.".
                        if (booking == null)
                        {
                            errorMessage = errorMessage + "booking is null. | ";
                        }
                        if (booking != null && booking.User == null)
                        {
                            errorMessage = errorMessage + "booking.user is null. | ";
                        }
                        if (bookingUser == null)
                        {
                            errorMessage = errorMessage + "bookingUser is null.";
                        }

                        ErrorHelper.SaveExceptionToServer(errorMessage,null, resurs.butiksid);

                        return;
                    }


                    // check that Email is filled in
                    if (customerEmail == null || customerEmail.Trim() == "")
                    {
                        // Without a customer address there is no recipient, so nothing is sent.
                        ErrorHelper.SaveExceptionToServer("Booking-SendEmail: customerEmail missing");
                        return;
                    }


                    // Use placeholders if nothing has been saved at Customer
                    customerFirstname = customerFirstname ?? "(First name missing)";
                    // Null values here and on the line above become readable placeholders, while
                    // empty strings are kept. This also keeps the Trim calls in the formatting
                    // below from failing on null.
                    customerSurname = customerSurname ?? "(Last name missing)";
                    customerNumber = customerNumber ?? "(Customer number missing)";
                    customerPhone = customerPhone ?? "(Telephone number missing)";

                    // Get only the selected services
                    if (booking != null)
                    {
                        // Note holds services joined by "##" with a trailing "##". "Cut##Wash##"
                        // splits into "Cut", "Wash" and "", the loop skips the last element to
                        // give "Cut, Wash, ", and the two TrimEnd calls leave "Cut, Wash". The
                        // last element is always skipped, so Note must end with "##" for every
                        // service to be listed. A null Note throws into the outer catch.
                        string[] serviceArray = booking.Note.Split(new string[] { "##" }, StringSplitOptions.None);

                        if (serviceArray != null)
                        {
                            // Add the selected services to a text
                            for (int i = 0; i < serviceArray.Count(); i++)
                            {
                                // The last one item are "", because of the String.Split(), skip it
                                if (i + 1 < serviceArray.Count())
                                {
                                    bokservices = bokservices + serviceArray[i] + ", ";

                                }
                            }
                            // Remove the last ", "
                            bokservices = bokservices.TrimEnd().TrimEnd(',');
                        }
                        else
                        {
                            ErrorHelper.SaveExceptionToServer("Booking-SendEmail: serviceArray is null.");
                        }

                        // Date and time use the DateTimeFormat patterns in the thread's current
                        // culture.
                        bokDate = booking.StartTime.ToString(DateTimeFormat.DefaultDate);
                        bokTime = booking.StartTime.ToString(DateTimeFormat.DefaultTime);
                    }

                    var subject = "";
                    var messageHtml = "";

                    // Message depending on type
                    switch (emailType)
                    {
                        // Each email type selects its own subject and body template from the
                        // resource. A type not listed here leaves both empty, and they later
                        // format to empty text.
                        case BookingEmailType.Booking:
                            {
                                subject = resurs.emailamnebokning;
                                messageHtml = resurs.emailtextbokning;
                                break;
                            }
                        case BookingEmailType.Confirm:
                            {
                                subject = resurs.emailamnebekrafta;
                                messageHtml = resurs.emailtextbekrafta;
                                break;
                            }
                        case BookingEmailType.Rejecct:
                            {
                                subject = resurs.emailamneavvisa;
                                messageHtml = resurs.emailtextavvisa;
                                break;
                            }
                        case  BookingEmailType.Delete :
                            {
                                subject = resurs.emailamneavboka;
                                messageHtml = resurs.emailtextavboka;
                                break;
                            }
                    }
                    
                    // Message
                    var message = new MailMessage();
                    try
                    {
                        // The sender is the resource's own address, shown with the store name.
                        // butikregister must be loaded, because it is also read for the template
                        // arguments.
                        message.From = new MailAddress(resurs.emailadress, resurs.butikregister.namn ?? "");
                        message.To.Add(new MailAddress(customerEmail));

                        message.Headers.Add("Message-Id",
                            string.Format("<{0}@{1}>", Guid.NewGuid().ToString(), "portal-one.example"));

                        // Subject and body are composite format strings over the same thirteen
                        // arguments: {0} newline, {1} visningsnamn, {2} store name, {3} address,
                        // {4} postnr, {5} ort, {6} first name, {7} surname, {8} customer number,
                        // {9} phone, {10} date, {11} time, {12} services. A subject "Booking {10}
                        // {11}" becomes the booking date and time. An index above 12 throws
                        // FormatException, which the catch below logs.
                        message.Subject = string.Format(subject ?? "", Environment.NewLine, resurs.visningsnamn,
                            resurs.butikregister.namn, resurs.butikregister.adress, resurs.butikregister.postnr,
                            resurs.butikregister.ort,
                            customerFirstname.Trim(), customerSurname.Trim(), customerNumber.Trim(),
                            customerPhone.Trim(), bokDate, bokTime, bokservices);

                        // IsBodyHtml keeps its default of false, so the body is sent as plain
                        // text.
                        message.Body = string.Format(messageHtml ?? "", Environment.NewLine, resurs.visningsnamn,
                            resurs.butikregister.namn, resurs.butikregister.adress, resurs.butikregister.postnr,
                            resurs.butikregister.ort,
                            customerFirstname.Trim(), customerSurname.Trim(), customerNumber.Trim(),
                            customerPhone.Trim(), bokDate, bokTime, bokservices);
                    }
                    catch (Exception ex)
                    {
                        ErrorHelper.SaveExceptionToServer("Booking-SendEmail: new MailMessage", ex);
                        return;
                    }

                    // SMTP Client
                    SmtpClient smtpClient;
                    try
                    {
                        var smtpServer = string.IsNullOrWhiteSpace(resurs.emailsmtpserver)
                            ? "smtp.mailhost.example"
                            : resurs.emailsmtpserver;
                        // A missing port becomes 25, so the constructor without a port is used
                        // only when -1 is stored.
                        var smtpPort = resurs.emailsmtpport ?? 25;


                        smtpClient = smtpPort != -1 ? new SmtpClient(smtpServer, smtpPort) : new SmtpClient(smtpServer);

                        var username = resurs.emailsmtpanvnamn;
                        var password = resurs.emailsmtplosen;

                        // Use username and password
                        if (!string.IsNullOrWhiteSpace(username) && !string.IsNullOrWhiteSpace(password))
                        {
                            // Unlike the test method, this method always decrypts the stored
                            // password, using the same key and IV.
                            var objUTF8 = new UTF8Encoding();
                            var arrkey = objUTF8.GetBytes("REPLACE_WITH_24_BYTE_KEY");
                            var arriv = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 };
                            var objcTripleDES = new cTripleDES(arrkey, arriv);
                            var lscryptpass = password;
                            var regpassword = objcTripleDES.Decrypt(lscryptpass);

                            smtpClient.UseDefaultCredentials = false;
                            smtpClient.Credentials = new NetworkCredential(username, regpassword);
                        }
                        // Default credentials
                        else
                        {
                            // What UseDefaultCredentials = true sets; Mono's SmtpClient refuses that setter.
                            smtpClient.Credentials = CredentialCache.DefaultNetworkCredentials;
                        }

                        // SSL
                        smtpClient.EnableSsl = resurs.emailsmtpSSL ?? false;
                    }
                    catch (Exception ex)
                    {
                        ErrorHelper.SaveExceptionToServer("Booking-SendEmail: new SmtpClient", ex);
                        return;
                    }

                    // A failed send is logged and tried once more. If the retry also fails, the
                    // outer catch logs it.
                    try
                    {
                        smtpClient.Send(message);
                    }
                    catch (Exception ex)
                    {
                        ErrorHelper.SaveExceptionToServer("Booking-SendEmail: smtpClient.Send(message);", ex);

                        //Resend Email
                        smtpClient.Send(message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every error ends here, so no exception leaves the thread and the caller is never
                // told that a mail failed.
                ErrorHelper.SaveExceptionToServer("Booking-SendEmail: ", ex);
            }
        }



        #region Send Email NEW

        /// <summary>
        /// Starts SendEmailResetPasswordThread on a new thread with bookingUser and link, then
        /// returns at once. As with SendEmailBooking, errors while sending are logged inside the
        /// thread.
        /// </summary>
        public static void SendEmailResetPassword(BookingCalendarUser bookingUser, StoreEmailSettings emailSettings, string link)
        {
            try
            {
                var thread = new Thread(() => SendEmailResetPasswordThread(bookingUser, link));
                thread.Start();
            }
            catch (Exception ex)
            {
                ErrorHelper.SaveExceptionToServer(@"ResetPassword-SendEmail | Threading ");
            }
        }

        /// <summary>
        /// Sends an HTML reset mail with a fixed subject through a fixed server. It does nothing
        /// when the user or the user's address is missing.
        /// </summary>
        public static void SendEmailResetPasswordThread(BookingCalendarUser bookingUser, string link)
        {
            try
            {
                if (bookingUser != null && !string.IsNullOrWhiteSpace(bookingUser.Email))
                {
                    // The thread culture is set from CultureName so that
                    // ViewRes.Email.ResetPasswordMail resolves in the user's language; {0} is
                    // filled with the link and {1} with the username. An unknown culture name
                    // throws into the outer catch.
                    var culture = new CultureInfo(bookingUser.CultureName);
                    System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                    System.Threading.Thread.CurrentThread.CurrentUICulture = culture;

                    var subject = "Reset Password";
                    var messageHtml = string.Format(ViewRes.Email.ResetPasswordMail, link, bookingUser.Username);

                    // Message
                    var message = new MailMessage();

                    var fromEmail = "";
                    // The sender is chosen from substrings of the link, compared in lower case and
                    // checked in order. A link containing both "sharp" and "nutid" gets the first
                    // address, and any other link gets the third. A null link throws into the
                    // outer catch.
                    if (link.ToLower().Contains("sharp"))
                    {
                        fromEmail = "do-not-reply@portal-one.example";
                    }
                    else if (link.ToLower().Contains("nutid"))
                    {
                        fromEmail = "do-not-reply@portal-two.example";
                    }
                    else
                    {
                        fromEmail = "do-not-reply@portal-three.example";
                    }



                    try
                    {
                        // Unlike the booking mail, this body is sent as HTML.
                        message.IsBodyHtml = true;
                        message.From = new MailAddress(fromEmail, "Web Booking (NO REPLY)");
                        message.To.Add(new MailAddress(bookingUser.Email, bookingUser.Firstname + " " + bookingUser.Lastname));
                        message.Headers.Add("Message-Id", string.Format("<{0}@{1}>", Guid.NewGuid().ToString(), "portal-one.example"));

                        message.Subject = subject;
                        message.Body = messageHtml;
                    }
                    catch (Exception ex)
                    {
                        ErrorHelper.SaveExceptionToServer("ResetPassword-SendEmail: new MailMessage", ex);
                        return;
                    }

                    // SMTP Client
                    SmtpClient smtpClient;
                    try
                    {
                        // Uses a fixed server on port 25 with default network credentials and no
                        // SSL; no per-store settings apply.
                        var smtpServer = "smtp.mailhost.example";
                        var smtpPort = 25;

                        smtpClient = smtpPort != -1 ? new SmtpClient(smtpServer, smtpPort) : new SmtpClient(smtpServer);

                        // What UseDefaultCredentials = true sets; Mono's SmtpClient refuses that setter.
                        smtpClient.Credentials = CredentialCache.DefaultNetworkCredentials;

                        // SSL
                        smtpClient.EnableSsl = false;
                    }
                    catch (Exception ex)
                    {
                        ErrorHelper.SaveExceptionToServer("ResetPassword-SendEmail: new SmtpClient", ex);
                        return;
                    }

                    // Uses the same single retry as the booking mail, and a second failure goes to
                    // the outer catch.
                    try
                    {
                        smtpClient.Send(message);
                    }
                    catch (Exception ex)
                    {
                        ErrorHelper.SaveExceptionToServer("ResetPassword-SendEmail: smtpClient.Send(message);", ex);

                        //Resend Email
                        smtpClient.Send(message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches every error, so no exception leaves the reset-mail thread.
                ErrorHelper.SaveExceptionToServer("ResetPassword-SendEmail: ", ex);
            }
        }

        #endregion Send Email NEW
    }
}
