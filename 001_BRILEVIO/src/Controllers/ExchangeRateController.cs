/*
 * Creates, updates and deletes exchange rate rows in valutakurser through authorized Web API
 * actions, each with its own FENNENOREntities context. Post picks insert or update by the sign of
 * the incoming Id, and Delete removes the row outright rather than flagging it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;

using BRILEVIO.Entities;
using BRILEVIO.Models;

namespace BRILEVIO.Controllers
{
    public class ExchangeRateController : ApiController
    {
        [Authorize]
        public HttpResponseMessage Post(ExchangeRate exchangeRate)
        {
            // Binding or validation errors end with 400 before any database work.
            if (!ModelState.IsValid)
            {
                return Request.CreateResponse(HttpStatusCode.BadRequest);
            }
            using (FENNENOREntities context = new FENNENOREntities())
            {
                // An Id above zero must name an existing row or the call gives 404; an Id of zero
                // or less always inserts, so a client cannot choose the new row's id.
                if (exchangeRate.Id > 0)
                {
                    var updateExchangeRate = context.valutakurser.Where(
                        e => e.id == exchangeRate.Id).FirstOrDefault();
                    if (updateExchangeRate == null)
                    {
                        return Request.CreateResponse(HttpStatusCode.NotFound);
                    }
                    // Only Currency.Id is stored, so a request with a null Currency throws here
                    // and in the insert branch.
                    updateExchangeRate.valutorid = exchangeRate.Currency.Id;
                    updateExchangeRate.datumfran = exchangeRate.DateFrom;
                    updateExchangeRate.datumtill = exchangeRate.DateTo;
                    updateExchangeRate.kurs = exchangeRate.Rate;
                    context.SaveChanges();
                    return Request.CreateResponse(HttpStatusCode.OK);
                }
                else
                {
                    context.valutakurser.Add(new Entities.valutakurser() { valutorid = exchangeRate.Currency.Id, datumfran = exchangeRate.DateFrom, datumtill = exchangeRate.DateTo, kurs = exchangeRate.Rate });
                    context.SaveChanges();
                    return Request.CreateResponse(HttpStatusCode.Created);
                }
            }
        }

        /// <summary>
        /// Hard delete, unlike the borttagen flag used for discount groups; an unknown id gives
        /// 404.
        /// </summary>
        [Authorize]
        public HttpResponseMessage Delete(int id)
        {
            using (FENNENOREntities context = new FENNENOREntities())
            {
                var deleteExchangeRate = context.valutakurser.Where(
                        e => e.id == id).FirstOrDefault();
                if (deleteExchangeRate == null)
                {
                    return Request.CreateResponse(HttpStatusCode.NotFound);
                }
                context.valutakurser.Remove(deleteExchangeRate);
                context.SaveChanges();
                return Request.CreateResponse(HttpStatusCode.OK);
            }
        }
    }
}
