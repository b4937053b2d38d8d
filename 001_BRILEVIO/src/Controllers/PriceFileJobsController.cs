/*
 * Records price file jobs and their progress in prisfilerjobb. Post either updates the job with
 * the given id or creates a new one, together with its Prisfiler record and one store link for
 * each listed store. UpdateProgress and CompleteJob each change one field of a job found by id.
 * Each action opens its own context in a using block and saves once. Only Post carries the
 * Authorize attribute.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRILEVIO.Entities;
using BRILEVIO.Models;
using PriceFileJob = BRILEVIO.Models.PriceFileJob;
using PriceFileJobEntity = BRILEVIO.Entities.prisfilerjobb;
using JobStore = BRILEVIO.Entities.prisfilerjobb_butikregister;

namespace BRILEVIO.Controllers
{
    public class PriceFileJobsController : ApiController
    {
        [Authorize]
        public HttpResponseMessage Post(PriceFileJob job)
        {
            using (var db = new FENNENOREntities())
            {
                // An existing job has its counters, start and fardig overwritten. Its price file
                // and store links stay unchanged.
                var j = db.prisfilerjobb.Where(x => x.id == job.Id).FirstOrDefault();
                if (j != null)
                {
                    j.artiklarklara = job.ArticlesComplete;
                    j.artiklartotalt = job.ArticlesTotal;
                    j.raderklara = job.RowsComplete;
                    j.radertotalt = job.RowsTotal;
                    j.start = job.Start;
                    j.fardig = job.Done;
                }
                else
                {
                    // A new job gets a new Prisfiler record built from job.PriceFile. Each store
                    // link references jb itself, so the job's new id is filled in when everything
                    // is saved.
                    var jb = new PriceFileJobEntity()
                    {
                        artiklarklara = job.ArticlesComplete,
                        artiklartotalt = job.ArticlesTotal,
                        raderklara = job.RowsComplete,
                        radertotalt = job.RowsTotal,
                        Prisfiler = new Prisfiler() { FilBeskrivning = job.PriceFile.Description, Filen = job.PriceFile.File },
                        start = job.Start,
                        fardig = job.Done
                    };
                    db.prisfilerjobb.Add(jb);

                    foreach( var store in job.Stores )
                    {
                        db.prisfilerjobb_butikregister.Add(new JobStore()
                        {
                            butikregisterid = store.Id,
                            prisfilerjobb = jb
                        });
                    }
                }
                // A single SaveChanges writes either the update, or the new job with its price
                // file and links. The reply is 204 with no body.
                db.SaveChanges();
                return Request.CreateResponse(HttpStatusCode.NoContent);
            }  
            
        }

        /// <summary>
        /// Changes only artiklarklara. Returns 204 when the job exists and 404 otherwise.
        /// </summary>
        public HttpResponseMessage UpdateProgress( int id, int articlesComplete )
        {
            using( var db = new FENNENOREntities() )
            {
                var j = db.prisfilerjobb.Where(x => x.id == id).FirstOrDefault();
                if (j != null)
                {
                    j.artiklarklara = articlesComplete;
                    db.SaveChanges();
                    return Request.CreateResponse(HttpStatusCode.NoContent);
                }
                else return Request.CreateResponse(HttpStatusCode.NotFound);
            }
        }

        /// <summary>
        /// Sets fardig to true and leaves the counters as they are. Returns 204 or 404, as
        /// UpdateProgress does.
        /// </summary>
        public HttpResponseMessage CompleteJob( int id )
        {
            using (var db = new FENNENOREntities())
            {
                var j = db.prisfilerjobb.Where(x => x.id == id).FirstOrDefault();
                if (j != null)
                {
                    j.fardig = true;
                    db.SaveChanges();
                    return Request.CreateResponse(HttpStatusCode.NoContent);
                }
                else return Request.CreateResponse(HttpStatusCode.NotFound);
            }
        }
    }
}
