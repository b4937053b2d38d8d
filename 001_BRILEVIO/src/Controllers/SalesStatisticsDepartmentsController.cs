using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using BRILEVIO.Controllers.HelpClasses;
using BRILEVIO.Entities;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers
{
    /// <summary>
    /// Department-level sales statistics for a date range, converted to the requested currency. GET
    /// covers all stores, POST only the given store ids.
    /// </summary>
    public class SalesStatisticsDepartmentsController : ApiController
    {
        [Authorize]
        public HttpResponseMessage Get(DateTime fromDate, DateTime toDate, int currencyId)
        {
            using (var hk = new FENNENOREntities())
            {
                // Fetch all statistics departments during specific dates from database
                var statisticsDepartments = StatisticsQueries.GetStatisticsDepartments(fromDate, toDate);

                // Calculate exchange rate for fetched statistics
                var statDtos = ExchangeRateHelper.CalculateExchangeRates(hk, statisticsDepartments.ToList(), currencyId);

                return Request.CreateResponse(HttpStatusCode.OK, statDtos);
            }
        }

        [Authorize]
        public HttpResponseMessage Post(DateTime fromDate, DateTime toDate, List<int> storeIds, int currencyId)
        {
            // Initialize the list if it is null
            storeIds = storeIds ?? new List<int>();

            // Unlike the plain statistics endpoint, 0 is not removed here, so the store id list
            // reaches the query as sent. A null list becomes an empty list.
            using (var hk = new FENNENOREntities())
            {
                // Fetch all statistics departments during specific dates from database
                var statisticsDepartments = StatisticsQueries.GetStatisticsDepartments(fromDate, toDate, storeIds);

                // Calculate exchange rate for fetched statistics
                var statDtos = ExchangeRateHelper.CalculateExchangeRates(hk, statisticsDepartments, currencyId);

                return Request.CreateResponse(HttpStatusCode.OK, statDtos);
            }
        }
    }
}
