/*
 * Lists a store's sales whose cash register date falls inside a date range, and accepts a posted
 * list of sales, which it answers with OK.
 */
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
    public class LastSalesController : ApiController
    {
        /// <summary>
        /// Both bounds are inclusive and are compared against kassadatum with its time part, so an
        /// enddate at midnight leaves out sales later that same day.
        /// </summary>
        [Authorize]
        public HttpResponseMessage Get(int storeid, DateTime startdate, DateTime enddate)
        {
            //staff = person, Forsaljningsvarugrupp = mainitem, Sum  price of all items sold:Totalafslut
            using (FENNENOREntities hk = new FENNENOREntities())
            {
                var query = hk.forsaljning.Where(f => f.butiksid == storeid && f.kassadatum >= startdate && f.kassadatum <= enddate);

                List<Sales> sList;
                // Any() issues its own query, and the foreach then runs the filter again. With no
                // matching rows the response body is null rather than an empty list.
                if (query.Any())
                {
                    sList = new List<Sales>();
                    foreach (var sales in query)
                    {
                        // Each sale is mapped field by field, and SalesDepartments is always left
                        // null, so the response carries no item groups.
                        sList.Add(new Sales()
                                      {
                                          Clerk = sales.sign,
                                          StoreId = sales.butiksid,
                                          Id = sales.id,
                                          ReceiptNumber = sales.kvittonr,
                                          SalesDate = sales.salddatum,
                                          CashRegisterDate = sales.kassadatum,
                                          TerminalId = sales.terminalid,
                                          SalesDepartments = null
                                      });
                    }
                }
                else
                {
                    sList = null;
                }
               
                return Request.CreateResponse(HttpStatusCode.OK, sList);
            }
        }

        [Authorize]
        public HttpResponseMessage Post(List<Sales> sList)
        {
            return Request.CreateResponse(HttpStatusCode.OK, "OK");
        }
    }
}
