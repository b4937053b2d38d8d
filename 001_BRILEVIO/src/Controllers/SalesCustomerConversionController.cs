using BRILEVIO.Controllers.HelpClasses;
using BRILEVIO.Entities;
using BRILEVIO.Models;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace BRILEVIO.Controllers
{
    public class SalesCustomerConversionController : ApiController
    {
        [Authorize]
        public HttpResponseMessage Post(IEnumerable<Sales> sales)
        {
            using (var context = new FENNENOREntities())
            {
                foreach (var tempSale in sales)
                {
                    // Only sales still carrying kundid -1 are matched, so a receipt already linked
                    // to a customer is skipped on repeat posts.
                    var result = context.forsaljning.Where(k => k.butiksid == tempSale.StoreId
                                                                            && k.kvittonr == tempSale.ReceiptNumber
                                                                            && k.kundid == -1);
                    if (result.Any())
                    {
                        var id = result.First().id;
                        if (tempSale.StoreCustomer != null)
                        {
                            var customerResult = context.kundregister.Where(k => k.butiksid == tempSale.StoreId
                                                                            && k.kundnr == tempSale.StoreCustomer.CustomerNumber);
                            if (customerResult.Any())
                            {
                                // A matching customer is linked only when found; a newly inserted
                                // customer is not linked to this sale in the same call.
                                result.First().kundid = customerResult.First().id;
                            }
                            else if (!context.kundregister.Local.Any(k => k.butiksid == tempSale.StoreId
                                                                            && k.kundnr == tempSale.StoreCustomer.CustomerNumber))
                            {
                                // Insert the new customer
                                context.kundregister.Add(StoreCustomerHelper.CreateStoreCustomer(context, tempSale.StoreCustomer));
                            }
                        }
                        var existingPayments = context.betalningstyp.Where(k => k.forsaljningid == id);
                        // Payments are written only when the sale has none, so posting the same
                        // receipt twice does not duplicate them.
                        if (!existingPayments.Any() && !context.betalningstyp.Local.Any(k => k.forsaljningid == id))
                        {
                            // Insert payment
                            foreach (var payment in tempSale.Payments)
                            {
                                var paymentType = new betalningstyp()
                                {
                                    forsaljningid = id,
                                    summa = payment.Amount,
                                    betalningsmetodid = (int)payment.PaymentMethod
                                };

                                context.betalningstyp.Add(paymentType);
                            }
                        }
                    }
                }
                // One SaveChanges for the whole batch: every sale is stored together, and a
                // failure stores none of them.
                context.SaveChanges();
            }

            return Request.CreateResponse(HttpStatusCode.OK);
        }
    }
}
