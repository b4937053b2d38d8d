using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRILEVIO.Entities;
using BRILEVIO.Models;
using BRILEVIO.Controllers.HelpClasses;

namespace BRILEVIO.Controllers
{
    /// <summary>
    /// Sales statistics for a date range, with amounts converted to the requested currency. GET
    /// covers all stores, POST only the given store ids.
    /// </summary>
    public class SalesStatisticsController : ApiController
    {
        [Authorize]
        public HttpResponseMessage Get(DateTime fromDate, DateTime toDate, int currencyId)
        {
            // The rate conversion reads from this context, so it must run inside the using block,
            // before the context is disposed.
            using (var hk = new FENNENOREntities())
            {
                // Fetch all statistics during specific dates from database
                var statistics = StatisticsQueries.GetStatistics(fromDate, toDate);

                // Calculate exchange rate for fetched statistics
                var statDtos = ExchangeRateHelper.CalculateExchangeRates(hk, statistics.ToList(), currencyId);

                return Request.CreateResponse(HttpStatusCode.OK, statDtos);
            }
        }

        [Authorize]
        public HttpResponseMessage Post(DateTime fromDate, DateTime toDate, List<int> storeIds, int currencyId)
        {
            // Initialize the list if it is null
            storeIds = storeIds ?? new List<int>();

            // List.Remove drops only the first 0, so for [0, 0, 5] the list becomes [0, 5]. With
            // the first 0 gone, the query gets only real store ids.
            using (var hk = new FENNENOREntities())
            {
                // Remove 0 from the list if it is in
                storeIds.Remove(0);
                
                // Fetch all statistics during specific dates from database
                var statistics = StatisticsQueries.GetStatistics(fromDate, toDate, storeIds);

                // Calculate exchange rate for fetched statistics
                var statDtos = ExchangeRateHelper.CalculateExchangeRates(hk, statistics, currencyId);

                return Request.CreateResponse(HttpStatusCode.OK, statDtos);
            }
        }
    }
}
