/*
 * Starts price-file import jobs. Each action checks that the price file and the template exist,
 * saves a new prisfilerjobb row with one link row per store, and then launches the external
 * importer executable with the file id, template id and new job id as arguments. The GET and POST
 * actions differ in how they receive input, in the initial counter values and in how they treat a
 * missing store list. Both return the job id in a one-element list without waiting for the
 * importer. LogInfo appends timestamped lines to a log file beside the importer, and exceptions
 * become a 500 through ErrorHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using BRILEVIO.Entities;
using System.Diagnostics;
using System.Net.Http;
using System.IO;
using BRILEVIO.Controllers.HelpClasses;
using System.Net;
using BRILEVIO.Models;


namespace BRILEVIO.Controllers
{
    public class RunImportController : ApiController
    {
        [Authorize]
        public HttpResponseMessage Get(int fileId, int templateId, List<int> storeIds)
        {
            try
            {
                using (FENNENOREntities context = new FENNENOREntities())
                {
                    // Both lookups run before either is checked, and the file is checked first, so
                    // a request missing both gets "File not found".
                    Prisfiler pricefileFromDB = context.Prisfiler.Where(f => f.id == fileId).FirstOrDefault();
                    MallarPrisfiler templateFromDB = context.MallarPrisfiler.Where(t => t.id == templateId).FirstOrDefault();

                    if (pricefileFromDB != null)
                    {
                        if (templateFromDB != null)
                        {
                            // Unlike the POST action, this sets the article total to 0 rather than
                            // -1 and leaves the row counters unset.
                            prisfilerjobb newJob = new prisfilerjobb
                            {
                                artiklarklara = 0,
                                artiklartotalt = 0,
                                fardig = false,
                                prisfilerid = fileId,
                                mallarprisfilerid = templateId,
                                start = DateTime.Now
                            };
                            context.prisfilerjobb.Add(newJob);
                            // A null store list gives a job with no store links; each listed id
                            // adds one link row, duplicates included.
                            if (storeIds != null)
                            {
                                foreach (int st in storeIds)
                                {
                                    // The link refers to the job object, not to an id, because the
                                    // job has no database id until it is saved; Entity Framework
                                    // inserts the job first and fills in the foreign key.
                                    prisfilerjobb_butikregister j_b = new prisfilerjobb_butikregister
                                    {
                                        prisfilerjobb = newJob,
                                        butikregisterid = st
                                    };
                                    context.prisfilerjobb_butikregister.Add(j_b);
                                }
                            }
                            // One SaveChanges writes the job and its links together and assigns
                            // newJob.id, which the importer arguments below need.
                            context.SaveChanges();

                            ProcessStartInfo psi = new ProcessStartInfo();
                            // The importer path is resolved under the web root, so the exe must
                            // sit in ZenlaRelPriceFileImporter beside the site.
                            psi.FileName = HttpContext.Current.Server.MapPath("~/ZenlaRelPriceFileImporter/ZenlaRelPriceFileImporter.exe");
                            // Example: fileId 12, templateId 3 and new job id 40 give the
                            // arguments "12 3 40".
                            psi.Arguments = string.Format("{0} {1} {2}", fileId, templateId, newJob.id);
                            psi.UseShellExecute = true;
                            LogInfo("Startar importprocess på " + psi.FileName);
                            // Start returns once the process is launched, so the response does not
                            // show whether the import succeeds; if the exe is missing, Start
                            // throws and the catch returns 500, but the job row is already saved.
                            Process.Start(psi);
                            LogInfo("Processen startades.");
                            return Request.CreateResponse(HttpStatusCode.OK, new List<int> { newJob.id });
                        }
                        return Request.CreateResponse(HttpStatusCode.NotFound, "Template not found");
                    }
                    return Request.CreateResponse(HttpStatusCode.NotFound, "File not found");
                }
            }
            catch (Exception e)
            {
                // The exception is stored with the file and template ids for context.
                ErrorHelper.SaveExceptionToServer(string.Format("FileID: {0} TemplateID: {1}", fileId, templateId), e);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(e));
            }
        }

        [Authorize]
        public HttpResponseMessage Post(BRILEVIO.Models.ImportPost post)
        {
            try
            {
                using (FENNENOREntities context = new FENNENOREntities())
                {
                    Prisfiler pricefileFromDB = context.Prisfiler.Where(f => f.id == post.FileId).FirstOrDefault();
                    MallarPrisfiler templateFromDB = context.MallarPrisfiler.Where(t => t.id == post.TemplateId).FirstOrDefault();

                    if (pricefileFromDB != null)
                    {
                        if (templateFromDB != null)
                        {
                            // radertotalt takes the same -1 marker as artiklartotalt, while both
                            // done counters start at 0.
                            prisfilerjobb newJob = new prisfilerjobb
                            {
                                artiklarklara = 0,
                                artiklartotalt = -1, //Not yet known
                                fardig = false,
                                prisfilerid = post.FileId,
                                mallarprisfilerid = post.TemplateId,
                                start = DateTime.Now,
                                raderklara = 0,
                                radertotalt = -1,

                            };
                            context.prisfilerjobb.Add(newJob);

                            // A null StoreIds makes this foreach throw before SaveChanges, so
                            // nothing is stored and the catch answers 500.
                            foreach (int st in post.StoreIds)
                            {
                                prisfilerjobb_butikregister j_b = new prisfilerjobb_butikregister
                                {
                                    prisfilerjobb = newJob,
                                    butikregisterid = st
                                };
                                context.prisfilerjobb_butikregister.Add(j_b);
                            }
                            context.SaveChanges();

                            ProcessStartInfo psi = new ProcessStartInfo();
                            psi.FileName = HttpContext.Current.Server.MapPath("~/ZenlaRelPriceFileImporter/ZenlaRelPriceFileImporter.exe");
                            psi.Arguments = string.Format("{0} {1} {2}", post.FileId, post.TemplateId, newJob.id);
                            psi.UseShellExecute = true;
                            LogInfo("Startar importprocess på " + psi.FileName);
                            Process.Start(psi);
                            LogInfo("Processen startades.");
                            return Request.CreateResponse(HttpStatusCode.OK, new List<int> { newJob.id });
                        }
                        return Request.CreateResponse(HttpStatusCode.NotFound, "Template not found");
                    }
                    return Request.CreateResponse(HttpStatusCode.NotFound, "File not found");
                }
            }
            catch (Exception e)
            {
                ErrorHelper.SaveExceptionToServer(string.Format("FileID: {0} TemplateID: {1}", post.FileId, post.TemplateId), e);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(e));
            }
        }

        /// <summary>
        /// Log info from the webservice into a file
        /// </summary>
        [Authorize]
        private static void LogInfo(string message)
        {
            // An exception while writing goes to ErrorHelper with the message and does not reach
            // the calling action.
            try
            {
                DateTime now = DateTime.Now;
                // FileMode.Append creates the file if it is absent and writes at its end;
                // FileShare.ReadWrite lets other handles read or write the file while it is open
                // here.
                FileStream fileStream = new FileStream(HttpContext.Current.Server.MapPath("~/ZenlaRelPriceFileImporter/PriceFileImporterLog.txt"), FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                StreamWriter writer = new StreamWriter(fileStream);
                // The timestamp uses DateTime's default text form, which depends on the current
                // culture.
                writer.WriteLine("{0}: Info:{1}", now, message);
                // Closing the writer flushes it and also closes the underlying FileStream.
                writer.Close();
            }
            catch (Exception x)
            {
                ErrorHelper.SaveExceptionToServer(message, x);
            }
        }
    }
}
