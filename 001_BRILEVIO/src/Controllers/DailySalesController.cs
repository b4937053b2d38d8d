/*
 * Returns one sales summary per calendar day in an inclusive date range. For each day it loads the
 * sales whose kassadatum falls inside that day. It walks each sale's forsaljningvarugrupper rows
 * and adds up item count, VAT, net amount and discount into a DailySales, giving a list in day
 * order.
 */
using BRILEVIO.Controllers.HelpClasses;
using BRILEVIO.Entities;
using BRILEVIO.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace BRILEVIO.Controllers
{
    public class DailySalesController : ApiController
    {
        private FENNENOREntities _hk = new FENNENOREntities();
        [Authorize]
        public HttpResponseMessage Get(DateTime startDate, DateTime endDate)
        {
            var dailySales = new List<DailySales>();
            try
            {
                // Both ends are cut to midnight, so a start at 10:00 on one day and an end at
                // 08:00 two days later gives three entries; an end before the start gives an empty
                // list.
                for (DateTime date = startDate.Date; date.Date <= endDate.Date; date = date.AddDays(1))
                {
                    DateTime sday = date;
                    DateTime eday = date.AddHours(23).AddMinutes(59).AddSeconds(59);

                    var sales = _hk.forsaljning.Where(f => f.kassadatum >= sday && f.kassadatum <= eday)
                                               .Select(f => f.forsaljningvarugrupper);

                    var dailySale = new DailySales();

                    dailySale.Day = date;

                    foreach (var sale in sales)
                    {
                        foreach (var item in sale)
                        {
                            // Quantity is summed with its sign, so negative rows lower the count,
                            // while the amounts below are always added as positive values.
                            dailySale.AmountOfItems += item.antal;

                            if (item.antal > 0)
                            {
                                dailySale.VatSum += (item.momsbelopp * item.antal);
                                dailySale.NetSum += (item.nettobelopp * item.antal);
                                dailySale.Discount += item.rabatt;
                            }
                            else
                            {
                                // A negative quantity is flipped before multiplying: antal -2 with
                                // momsbelopp 5 adds 10 to VatSum. A zero quantity lands here and
                                // adds only its discount.
                                dailySale.VatSum += (item.momsbelopp * (item.antal * -1));
                                dailySale.NetSum += (item.nettobelopp * (item.antal * -1));
                                dailySale.Discount += item.rabatt;
                            }
                        }
                    }

                    dailySales.Add(dailySale);
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.SaveExceptionToServer(string.Format("StartDate: {0} EndDate: {1}", startDate, endDate), ex, 0);
                var error = new System.Web.Http.HttpError(ErrorHelper.GetExceptionData(ex));
                // Failures come back with status 200 and an HttpError body, so callers must check
                // the body to tell them from results.
                return Request.CreateResponse<HttpError>(HttpStatusCode.OK, error);
            }
            return Request.CreateResponse<List<DailySales>>(HttpStatusCode.OK, dailySales);
        }
    }
}
