using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRILEVIO.Entities;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers
{
    /// <summary>
    /// Contains functions for saving and getting missing reciepts.
    /// </summary>
    public class MissingRecieptsController : ApiController
    {
        [Authorize]
        public HttpResponseMessage Get(int storeid)
        {
            var data = HelpClasses.MissingRecieptsHelper.GetByStoreId(storeid);
            return Request.CreateResponse(HttpStatusCode.OK, data);
        }
        
        /// <summary>
        /// maxReciept must be at least the store's highest kvittonr, otherwise 400. Receipt numbers
        /// of 0 or below are ignored on both tables.
        /// </summary>
        [Authorize]
        public HttpResponseMessage Get(int storeid, int maxReciept)
        {
            using (FENNENOREntities hk = new FENNENOREntities())
            {
                // Linq get list of all saved reciept numbers bound to this store.
                var allReciptNumbers = hk.forsaljning.Where(f => f.butiksid == storeid && f.kvittonr > 0).Select(f => f.kvittonr).ToList();

                // Linq get list of all previously saved missing recipts
                var previousMissingRecipts = hk.saknadekvitton.Where(sk => sk.butiksid == storeid && sk.kvittonr > 0).Select(sk => sk.kvittonr).ToList();

                if (allReciptNumbers.Any() && maxReciept < allReciptNumbers.Max())
                {
                    return Request.CreateResponse(HttpStatusCode.BadRequest, "maxReciept is out of range (smaller than reciept on HK).");
                }
                var missing = HelpClasses.MissingRecieptsHelper.FindMissing(allReciptNumbers, maxReciept).ToList();
                // Numbers already recorded in saknadekvitton are not reported again.
                var result = missing.Except(previousMissingRecipts).ToList();
                // Keeps the last 100 numbers in the order FindMissing returns them, then sorts
                // those descending. For example, with 250 missing numbers the first 150 are
                // skipped.
                return Request.CreateResponse(HttpStatusCode.OK, result.Skip(Math.Max(0, result.Count() - 100)).OrderByDescending(x => x));
            }
        }

        // Insert one missing reciept at the time. Mainly used in IPad when sale has been canceled.
        [Authorize]
        public HttpResponseMessage SaveMissingReciept(int storeid, int recieptNo)
        {
            HelpClasses.MissingRecieptsHelper.SaveMissingReciept(storeid, recieptNo);

            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// Get a list of all missing reciepts for a specific store.
        /// </summary>
        /// <param name="storeid"></param>
        /// <returns>List<MissingReciepts></returns>
        [Authorize]
        public HttpResponseMessage GetMissingReciepts(int storeid)
        {
            return Request.CreateResponse(HttpStatusCode.OK, HelpClasses.MissingRecieptsHelper.GetMissingReciepts(storeid));
        }
        
        [Authorize]
        public HttpResponseMessage GetMissingRecieptsCount(int storeid)
        {
            return Request.CreateResponse(HttpStatusCode.OK, HelpClasses.MissingRecieptsHelper.GetMissingRecieptsCount(storeid));
        }

        /// <summary>
        /// Delete selected missing reciepts.
        /// </summary>
        /// <param name="storeid"></param>
        /// <param name="missingRecieptIds"></param>
        /// <returns></returns>
        [Authorize]
        public HttpResponseMessage RemoveMissingReciepts(int storeid, List<int> missingRecieptIds)
        {
            // The HTTP status code is whatever the helper returns.
            return Request.CreateResponse(HelpClasses.MissingRecieptsHelper.RemoveMissingReciepts(storeid, missingRecieptIds));
        }
    }
}
