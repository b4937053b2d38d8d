using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using BRILEVIO.Models;
using BRILEVIO.Entities;
using System.Net.Http;
using System.Net;
using System.Data.Entity;
using System.Web.Http.ModelBinding;

namespace BRILEVIO.Controllers
{
    /// <summary>
    /// For each region, one DailySales entry per calendar day from startDate to endDate inclusive,
    /// including days with no sales, where all sums stay at their defaults. If endDate is before
    /// startDate, every region gets an empty DailySales list.
    /// </summary>
    public class DailySalesPerRegionController : ApiController
    {
        /// <summary>
        /// Web API creates one controller per request, so this context serves all queries of a
        /// single request.
        /// </summary>
        private FENNENOREntities _hk = new FENNENOREntities();

        [Authorize]
        public HttpResponseMessage Get(DateTime startDate, DateTime endDate)
        {
            // Filled region by region; on any exception the partial list is dropped and error data
            // is returned instead.
            List<DailySalesPerRegion> dailySalesPerRegion = new List<DailySalesPerRegion>();

            try
            {
                // Get all regions
                var regions = _hk.region.Select(r => r);

                // Loop through all regions
                foreach (var region in regions)
                {
                    DailySalesPerRegion d = new DailySalesPerRegion();

                    // Create a region
                    var reg = new Region { Name = region.namn, Id = region.id };

                    d.Region = reg;
                    d.DailySales = new List<DailySales>();

                    // Loop thorugh all days between startdate and enddate
                    for (DateTime day = startDate.Date; day.Date <= endDate.Date; day = day.AddDays(1))
                    {
                        // Get the starttime and endtime of a day
                        var sday = day;
                        // The window runs from 00:00:00 to 23:59:59 of the same day, and both ends
                        // are compared inclusively.
                        var eday = day.AddHours(23).AddMinutes(59).AddSeconds(59);

                        // Filter forsaljning where the cash register date is between sday and eday AND the sales region id is the same as current region.
                        var salesGroups = from forsaljning in _hk.forsaljning.Where(f => f.kassadatum >= sday && f.kassadatum <= eday && f.butikregister.regionid == reg.Id)
                                select forsaljning.forsaljningvarugrupper;

                        // Create a daillysales
                        DailySales dailySales = new DailySales();

                        // Assign a day
                        dailySales.Day = day;

                        // The query for this region and day runs here, so there is one database
                        // round trip per region per day.
                        foreach (var varugrupper in salesGroups)
                        {
                            foreach (var varugrupp in varugrupper)
                            {
                                // The count keeps the sign of antal, so refunds lower
                                // AmountOfItems.
                                dailySales.AmountOfItems += varugrupp.antal;

                                // Both branches add the absolute quantity times the unit amount.
                                // For example, antal -2 with nettobelopp 50 adds 100, the same as
                                // antal 2. antal 0 goes to the else branch and adds nothing to the
                                // sums. Discount is added unchanged either way.
                                if (varugrupp.antal > 0)
                                {
                                    dailySales.VatSum += varugrupp.momsbelopp * varugrupp.antal;
                                    dailySales.NetSum += varugrupp.nettobelopp * varugrupp.antal;
                                    dailySales.Discount += varugrupp.rabatt;
                                }
                                else // amount is negative (refund) self * -1
                                {
                                    dailySales.VatSum += varugrupp.momsbelopp * (varugrupp.antal * -1);
                                    dailySales.NetSum += varugrupp.nettobelopp * (varugrupp.antal * -1);
                                    dailySales.Discount += varugrupp.rabatt;
                                }
                            }
                        }

                        // Add current DailySale to the list of all DailySales
                        d.DailySales.Add(dailySales);
                    }

                    // Add current DailySalesPerRegion to the list of all DailySalesPerRegion
                    dailySalesPerRegion.Add(d);
                }
            }
            catch (Exception e)
            {
                // Logs the requested date range together with the exception.
                HelpClasses.ErrorHelper.SaveExceptionToServer(string.Format("StartDate: {0} EndDate: {1}", startDate, endDate), e, 0);
                var myCustomError = new HttpError(HelpClasses.ErrorHelper.GetExceptionData(e));
                // Errors come back with status 200 and an HttpError body, so clients must check
                // the body rather than the status code.
                return Request.CreateResponse(HttpStatusCode.OK, myCustomError);
            }
          
            return Request.CreateResponse(HttpStatusCode.OK, dailySalesPerRegion);
        }
    }
}
