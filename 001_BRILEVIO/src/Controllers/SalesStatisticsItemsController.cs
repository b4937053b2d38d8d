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
    /// Item-level sales statistics for a date range, converted to the requested currency. GET
    /// covers all stores, POST only the given store ids.
    /// </summary>
    public class SalesStatisticsItemsController : ApiController
    {
        [Authorize]
        public HttpResponseMessage Get(DateTime fromDate, DateTime toDate, int currencyId)
        {
            using (var hk = new FENNENOREntities())
            {
                // Fetch all statistics items during specific dates from database
                var statisticsItems = StatisticsQueries.GetStatisticsItems(fromDate, toDate);

                // Calculate exchange rate for fetched statistics
                var statDtos = ExchangeRateHelper.CalculateExchangeRates(hk, statisticsItems.ToList(), currencyId);

                return Request.CreateResponse(HttpStatusCode.OK, statDtos);
            }
        }

        [Authorize]
        public HttpResponseMessage Post(DateTime fromDate, DateTime toDate, List<int> storeIds, int currencyId)
        {
            // Initialize the list if it is null
            storeIds = storeIds ?? new List<int>();

            // The context is only read here. Turning off change detection avoids a scan of tracked
            // entities on each query, and that scan grows with the number of item rows loaded.
            using (var hk = new FENNENOREntities())
            {
                // Entities are only read, so disable automatic change detection
                hk.Configuration.AutoDetectChangesEnabled = false;
                
                // Fetch all statistics items during specific dates from database
                var statisticsItems = StatisticsQueries.GetStatisticsItems(fromDate, toDate, storeIds);

                // Calculate exchange rate for fetched statistics
                var statDtos = ExchangeRateHelper.CalculateExchangeRates(hk, statisticsItems, currencyId);

                return Request.CreateResponse(HttpStatusCode.OK, statDtos);
            }
        }
    }
}
