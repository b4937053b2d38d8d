/*
 * Web API actions over the kundregister table that list, look up, count and bulk-synchronize store
 * customers. Each action opens its own FENNENOREntities context and turns rows into StoreCustomer
 * objects through StoreCustomerHelper. Post upserts customers keyed by customer number and store
 * id, saving after each one so that a failing customer is logged and counted as ignored without
 * stopping the rest. Lookups answer 200 with the customer, or 500 with error text.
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
using System.Data.Entity.Validation;

namespace BRILEVIO.Controllers
{
    public class StoreCustomerController : ApiController
    {
        #region Get
        [Authorize]
        public HttpResponseMessage Get()
        {
            try
            {
                var Customers = new List<StoreCustomer>();

                using (var _hk = new FENNENOREntities())
                {
                    var storeCustomers = _hk.kundregister
                                           .Select(k => k);

                    // Any runs its own query before the loop reads the rows; an empty table gives
                    // an empty list with status 200.
                    if (storeCustomers.Any())
                    {
                        foreach (var customer in storeCustomers)
                        {
                            Customers.Add(StoreCustomerHelper.GetCustomer(customer));
                        }
                    }

                    return Request.CreateResponse<List<StoreCustomer>>(HttpStatusCode.OK, Customers);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one while mapping a row, is logged with store id 0 and
                // answered with 500 and the exception text.
                ErrorHelper.SaveExceptionToServer(ex, 0);
                return Request.CreateResponse<string>(HttpStatusCode.InternalServerError, ErrorHelper.GetExceptionData(ex));
            }
        }
        [Authorize]
        public HttpResponseMessage Post(IEnumerable<StoreCustomer> customers)
        {
            // Tallies reported back in the response text.
            int updated = 0, newly = 0, ignored = 0;
            // Gathers validation messages from all customers, joined with no separator, for the
            // response.
            string validationErrors = "";
            // A null body skips the loop and reports zero for all three counts.
            if (customers != null)
            {
                // One context serves the whole batch, so each failure path below calls
                // DatabaseHelper.DiscardChanges; entries left pending by a failed customer would
                // otherwise go out again with the next customer's SaveChanges.
                using (var _hk = new FENNENOREntities())
                {
                    foreach (var storeCustomer in customers)
                    {
                        // Copied before the try so both catch blocks can log which customer
                        // failed.
                        int storeId = storeCustomer.StoreId;
                        string customerNumber = storeCustomer.CustomerNumber;
                        try
                        {
                            // A missing customer number or a store id of 0 cannot be matched, so
                            // the entry is counted as ignored with no lookup.
                            if (storeCustomer.CustomerNumber != null && storeCustomer.StoreId != 0)
                            {
                                // A customer is identified by the pair of number and store, so the
                                // same number in two stores means two customers; if a pair occurs
                                // twice, the first row found is updated.
                                var existingCustomer = _hk.kundregister
                                                          .Where(k => k.kundnr == storeCustomer.CustomerNumber && k.butiksid == storeCustomer.StoreId)
                                                          .FirstOrDefault();

                                if (existingCustomer != null)
                                {
                                    StoreCustomerHelper.UpdateCustomer(_hk, existingCustomer, storeCustomer);
                                    updated++;
                                }
                                else
                                {
                                    // The new customer and a bonus card built from it are both
                                    // added to the context, so the next SaveChanges inserts them
                                    // together.
                                    var newCustomer = StoreCustomerHelper.CreateStoreCustomer(_hk, storeCustomer);
                                    _hk.kundregister.Add(newCustomer);
                                    _hk.bonuskort.Add(StoreCustomerHelper.CreateNewBonusCard(_hk, newCustomer));

                                    newly++;
                                }
                            }
                            else
                                ignored++;

                            // Saving per customer keeps a failure to that one entry; customers
                            // earlier in the batch are already stored.
                            _hk.SaveChanges();
                        }
                        catch (DbEntityValidationException ex)
                        {
                            ErrorLog error = new ErrorLog()
                            {
                                StoreID = storeId,
                                Message = string.Format("Customer number: {0}", customerNumber),
                                Exception = ex.Message,
                                InnerException = (ex.InnerException == null ? "" : ex.InnerException.Message),
                                StackTrace = ex.StackTrace
                            };

                            // Every message is appended to the response text, but error.Message
                            // keeps only the last one, replacing the customer number set above.
                            foreach (var validationError in ex.EntityValidationErrors)
                            {
                                foreach (var item in validationError.ValidationErrors)
                                {
                                    validationErrors += item.ErrorMessage;
                                    error.Message = item.ErrorMessage;
                                }
                            }

                            DatabaseHelper.DiscardChanges(_hk);
                            ErrorHelper.SaveExceptionToServer(error);

                            ignored++;
                        }
                        catch (Exception ex)
                        {
                            // Any other failure is logged with customer number and store id and
                            // counted as ignored; its message is not added to the response.
                            DatabaseHelper.DiscardChanges(_hk);
                            ErrorHelper.SaveExceptionToServer(string.Format("Customer number: {0}", customerNumber), ex, storeId);
                            ignored++;
                        }
                    }
                }
            }

            // The status is always 200; validation messages, when any, follow the counts after a "
            // ||| " separator.
            if (validationErrors == "")
                return Request.CreateResponse<string>(HttpStatusCode.OK, string.Format("StoreCustomers synchronized( {0} ignored, {1} updated, {2} created)", ignored, updated, newly));
            else
                return Request.CreateResponse<string>(HttpStatusCode.OK, string.Format("StoreCustomers synchronized( {0} ignored, {1} updated, {2} created)", ignored, updated, newly) + " ||| " + validationErrors);
        }
        [Authorize]
        public HttpResponseMessage Get(int customerId)
        {
            string errors = "";
            try
            {
                using (var _hk = new FENNENOREntities())
                {
                    var dbCustomer = _hk.kundregister
                                        .Where(k => customerId == k.id)
                                        .FirstOrDefault();

                    // When no row matches, control falls through to the final return with errors
                    // still empty, giving 500 and an empty body.
                    if (dbCustomer != null)
                    {
                        StoreCustomer customer = StoreCustomerHelper.GetCustomer(dbCustomer);
                        return Request.CreateResponse<StoreCustomer>(HttpStatusCode.OK, customer);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.SaveExceptionToServer(string.Concat("CustomerID: ", customerId.ToString()), ex, 0);
                errors += ErrorHelper.GetExceptionData(ex);
            }

            return Request.CreateResponse<string>(HttpStatusCode.InternalServerError, errors);
        }
        [Authorize]
        public HttpResponseMessage Get(string orgNr)
        {
            string errors = "";
            try
            {
                using (var _hk = new FENNENOREntities())
                {
                    // If several rows share the OrgNr, only the first returned is used.
                    var dbCustomer = _hk.kundregister
                                        .Where(k => orgNr == k.OrgNr)
                                        .FirstOrDefault();

                    if (dbCustomer != null)
                    {
                        StoreCustomer customer = StoreCustomerHelper.GetCustomer(dbCustomer);
                        return Request.CreateResponse<StoreCustomer>(HttpStatusCode.OK, customer);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.SaveExceptionToServer(string.Concat("OrgNr: ", orgNr), ex, 0);
                errors += ErrorHelper.GetExceptionData(ex);
            }

            return Request.CreateResponse<string>(HttpStatusCode.InternalServerError, errors);
        }
        [Authorize]
        public HttpResponseMessage Get(string customerNr, int storeId)
        {
            string errors = "";
            try
            {
                using (var _hk = new FENNENOREntities())
                {
                    // Looks up a customer number within one store, the same key Post uses to match
                    // customers.
                    var dbCustomer = _hk.kundregister
                                        .Where(k => customerNr == k.kundnr && storeId == k.butiksid)
                                        .FirstOrDefault();

                    if (dbCustomer != null)
                    {
                        StoreCustomer customer = StoreCustomerHelper.GetCustomer(dbCustomer);
                        return Request.CreateResponse<StoreCustomer>(HttpStatusCode.OK, customer);
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the other lookups, the failure is logged under the requested store id.
                ErrorHelper.SaveExceptionToServer(string.Concat("CustomerNo: ", customerNr), ex, storeId);
                errors += ErrorHelper.GetExceptionData(ex);
            }

            return Request.CreateResponse<string>(HttpStatusCode.InternalServerError, errors);
        }
        [Authorize]
        public HttpResponseMessage GetCount()
        {
            // There is no try/catch here, so a database failure is not logged through ErrorHelper
            // and goes to Web API's own error handling.
            int count = 0;
            using (var _hk = new FENNENOREntities())
            {
                count = _hk.kundregister
                           .Select(k => k)
                           .Count();
            }

            return Request.CreateResponse(HttpStatusCode.OK, count);
        }
        #endregion
    }
}
