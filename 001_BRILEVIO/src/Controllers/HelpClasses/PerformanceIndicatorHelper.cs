using System;
using System.Data;
using System.Data.Entity.Core;
using System.Linq;
using System.Runtime.Remoting.Lifetime;
using System.Security.Cryptography.X509Certificates;
using BRILEVIO.Entities;

namespace BRILEVIO.Controllers.HelpClasses
{
    public class PerformanceIndicatorHelper
    {
        /// <summary>
        /// Every method assigns a new context to this per-thread static field before querying.
        /// </summary>
        [ThreadStatic]
        private static FENNENOREntities _hk;

        /// <summary>
        /// This function calculates the refund ratio before returning it
        /// to the datasource.
        /// </summary>
        /// <returns>A decimal representing the refund ratio number.</returns>
        public static decimal GetRefundRatio()
        {
            _hk = new FENNENOREntities();

            try
            {
                //Get the sales receipts that have actually generated sales.
                var salesReceipts = from fv in _hk.forsaljningvarugrupper
                                    where fv.antal > 0
                                    select fv.antal;

                var refundReceipts = from fv in _hk.forsaljningvarugrupper
                                     where fv.antal < 0
                                     select fv.antal;

                //Only calculate the ratio if both the lists contain receipts.
                if (salesReceipts.Any() && refundReceipts.Any())
                {
                    // Refund quantities are negative, so Math.Abs gives a positive percentage.
                    // Example: refunds -5 and sales 200 give 2.5.
                    var refundRatio = Math.Abs((decimal) refundReceipts.Sum()/ (decimal) salesReceipts.Sum()*100);
                    return refundRatio;
                }
            }
            catch (EntityException ex)
            {
                // Only EntityException is logged, and throw rethrows it with its original stack
                // trace.
                ErrorHelper.SaveExceptionToServer(ex);
                throw;
            }
            // Returns 0 when there are no sales lines or no refund lines.
            return 0;
        }

        /// <summary>
        /// This function calculates the profit margin ratio and returns it as an integer.
        /// </summary>
        public static int GetProfitMarginRatio()
        {
            _hk = new FENNENOREntities();

            var salesReceipts = from fv in _hk.forsaljningvarugrupper
                                where fv.antal > 0
                                select fv.nettobelopp;

            var purchaseReceipts = from fv in _hk.forsaljningvarugrupper
                                   where fv.antal > 0
                                   select fv.inpris;

            //Only calculate the ratio if both the lists contain receipts.
            if (salesReceipts.Any() && purchaseReceipts.Any())
            {
                var profit = salesReceipts.Sum() - purchaseReceipts.Sum();
                var revenue = salesReceipts.Sum();
                // Sums are nullable, hence .Value. Example: net 200, purchase 150 gives
                // (200-150)/200 = 0.25.
                decimal profitMarginRatio = (profit/revenue).Value;
                // The margin is returned in thousandths, so 0.25 becomes 250. The int cast
                // truncates, so 0.2505 still gives 250.
                decimal profitMarginInThousand = profitMarginRatio*1000;

                return (int)profitMarginInThousand;
            }
            return 0;
        }

        /// <summary>
        /// This function calculates the total revenue this month.
        /// </summary>
        public static int GetSalesThisMonth()
        {
            DateTime startOfMonth;

            _hk = new FENNENOREntities();

            //Find the first date of the current month.
            //Example: 2015-02-25 is the given date, returns 2015-02-01.

            var now = DateTime.Now;
            startOfMonth = new DateTime(now.Year, now.Month, 1);

            var receipts = from f in _hk.forsaljning
                           join fv in _hk.forsaljningvarugrupper on f.id equals fv.forsaljningid
                           where f.kassadatum >= startOfMonth && f.kassadatum < now
                           select fv.nettobelopp;

            if (receipts.Any())
            {
                // The int cast drops any fraction of the decimal sum.
                return (int)receipts.Sum();
            }
            return 0;
        }

        public static int GetSalesLastMonth()
        {
            DateTime startOfMonth;

            _hk = new FENNENOREntities();

            //Find the first date of the current month and of last month.
            //Example: 2015-02-25 is the given date, returns 2015-02-01.
            
            var now = DateTime.Now;
            var startOfCurrentMonth = new DateTime(now.Year, now.Month, 1);
            // AddMonths rolls over the year, so a start of 2015-01-01 gives 2014-12-01.
            var startOfLastMonth = startOfCurrentMonth.AddMonths(-1);

            startOfMonth = new DateTime(now.Year, now.Month, 1);

            var receipts = from f in _hk.forsaljning
                           join fv in _hk.forsaljningvarugrupper on f.id equals fv.forsaljningid
                           where f.kassadatum >= startOfLastMonth && f.kassadatum < startOfMonth
                           select fv.nettobelopp;

            if (receipts.Any())
            {
                return (int) receipts.Sum();
            }
            return 0;
        }

        public static int GetNetPerSale()
        {
            _hk = new FENNENOREntities();

            //Get the sales receipts that have actually generated sales.
            var salesReceipts = from fv in _hk.forsaljningvarugrupper
                                where fv.antal > 0
                                select fv.nettobelopp;

            var purchaseReceipts = from fv in _hk.forsaljningvarugrupper
                                 where fv.antal > 0
                                 select fv.nettobelopp;

            if (salesReceipts.Any() && purchaseReceipts.Any())
            {
                // Both queries select the same rows, so this is the net amount averaged per line
                // with a positive quantity. Example: 300 over 4 lines gives 75.
                var netPerSale = salesReceipts.Sum() / purchaseReceipts.Count();

                return (int) netPerSale;
            }

            return 0;
        }
    }
}
