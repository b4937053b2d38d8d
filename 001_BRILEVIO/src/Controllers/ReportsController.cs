using BRILEVIO.Controllers.HelpClasses;
using BRILEVIO.Entities;
using BRILEVIO.Models;
using BRILEVIO.Models.Reports;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace BRILEVIO.Controllers
{
    public class ReportsController : ApiController
    {
        [Authorize]
        public HttpResponseMessage GenerateShelfWarmer(ShelfWarmerPost post)
        {
            using (var context = new FENNENOREntities())
            {
                // Nullable stock figures from the stored procedure are mapped to 0 so the rows can
                // be converted without null checks.
                var storeReports = context.ShelfWarmer(post.SalesDate, post.DeliveryDate, post.StoreId).ToList();
                var statisticsList = storeReports.Select(x => new ShelfWarmer() { ItemNo = x.ItemNo, 
                    Description = x.Description, StockCount = x.StockCount ?? 0, 
                    StockValue = x.StockValue ?? 0, LastDeliveryDate = x.LastDeliveryDate,
                    LastSaleDate = x.LastSaleDate, DaysLastActivity = x.DaysLastActivity ?? 0 }).ToList();
                // Amounts are converted from the store's currency to the requested currency before
                // being returned.
                var exchangeList = ExchangeRateHelper.CalculateExchangeRates(context, statisticsList, post.StoreId, post.CurrencyId);

                return Request.CreateResponse(HttpStatusCode.OK, exchangeList);
            }
        }
    }
}
