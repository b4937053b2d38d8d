using BRILEVIO.Controllers.HelpClasses;
using BRILEVIO.Entities;
using BRILEVIO.Models;
using BRILEVIO.Models.SQL;
using System;
using System.Linq;
using System.Web.Http;

namespace BRILEVIO.Controllers
{
    public class SalesPerHourController : ApiController
    {
        // Sales per hour graphs and labels
        [Authorize]
        public ChartResult Post(SalesPerHour salesPerHour)
        {
            // This context is not disposed by a using block, unlike the other controllers.
            var context = new FENNENOREntities();

            // Slots run from 10 to 21 every 30 minutes; each slot string is parsed back to a
            // DateTime below and matched on time of day only.
            var timeTable = TimeTable.CreateTimeTable(10, 21, 30);

            var rawData = DatabaseHelper.Instance.Reader<SalesPerHourSql>().WithCommand("SalesPerHour")
                .AddParam("@kassadatumfran", salesPerHour.DateFrom)
                .AddParam("@kassadatumtill", salesPerHour.DateTo)
                .AddParam("@typ", (int)salesPerHour.Channel)
                .AddParam("@regionid", salesPerHour.RegionId)
                .AddParam("@kassadatumfran2", salesPerHour.ExtraDateFrom)
                .AddParam("@kassadatumtill2", salesPerHour.ExtraDateTo)
                .Execute().Select(s => new RawStatistics()
                {
                    Turnover = s.nettobelopp,
                    Date = s.kassadatum,
                    RegionId = s.regionid,
                }).ToList();
            // All label lists start as the same slot strings; SetMissingLabels fills in slots the
            // Extra rows do not cover.
            var result = new ChartResult()
            {
                Path = Constants.IMAGE_LOCATION_PATH.Replace("~", string.Empty),
                Date = DateTime.Now.ToFileTime().ToString() + ".png",
                _x = timeTable.Select(x => x.ToString()).ToList(),
                DateFrom_02 = timeTable.Select(x => x.ToString()).ToList(),
                DateTo_02 = timeTable.Select(x => x.ToString()).ToList(),
                DateFrom_03 = timeTable.Select(x => x.ToString()).ToList(),
                DateTo_03 = timeTable.Select(x => x.ToString()).ToList(),
                DateFrom_04 = timeTable.Select(x => x.ToString()).ToList(),
                DateTo_04 = timeTable.Select(x => x.ToString()).ToList()
            };

            foreach (var storeData in result._x)
            {
                // Statistics come from the request, not from rawData, and are matched to a slot by
                // exact time of day, so a sale at 10:15 falls in no 30-minute slot.
                foreach (var statistic in salesPerHour.Statistics.Where(i => DateTime.Parse(storeData).TimeOfDay == i.Date.TimeOfDay))
                {
                    // Check, Date filter 01
                    if (statistic.Date.Date >= salesPerHour.DateFrom && statistic.Date.Date <= salesPerHour.DateTo)
                    {
                        result.Series_01.Add(DateTime.Parse(storeData), statistic.Turnover);
                    }

                    // Check, Extra 01
                    if (statistic.Date.Date >= salesPerHour.ExtraDateFrom && statistic.Date.Date <= salesPerHour.ExtraDateTo)
                    {
                        result.Series_02.Add(DateTime.Parse(storeData), statistic.Turnover);
                    }
                }
            }

            // Extra 02
            foreach (var storeData in result.DateFrom_02)
            {
                // A slot with no matching statistic adds no row, so Rows lists can be shorter than
                // the slot list and lose alignment with the labels.
                if (salesPerHour.Extra02.Statistics.Select(x => x.Date.TimeOfDay).Contains(DateTime.Parse(storeData).TimeOfDay))
                {
                    // With several statistics at the same time of day only the first turnover is
                    // used.
                    result.Rows_02.Add(salesPerHour.Extra02.Statistics.Where(x => x.Date.TimeOfDay == DateTime.Parse(storeData).TimeOfDay).Select(x => x.Turnover).FirstOrDefault());
                }

                if (salesPerHour.Extra02.PreviousStatistics.Select(x => x.Date.TimeOfDay).Contains(DateTime.Parse(storeData).TimeOfDay))
                {
                    result.Rows_02_two.Add(salesPerHour.Extra02.PreviousStatistics.Where(x => x.Date.TimeOfDay == DateTime.Parse(storeData).TimeOfDay).Select(x => x.Turnover).FirstOrDefault());
                }
            }

            // Extra 03
            foreach (var storeData in result.DateFrom_03)
            {
                if (salesPerHour.Extra03.Statistics.Select(x => x.Date.TimeOfDay).Contains(DateTime.Parse(storeData).TimeOfDay))
                {
                    result.Rows_03.Add(salesPerHour.Extra03.Statistics.Where(x => x.Date.TimeOfDay == DateTime.Parse(storeData).TimeOfDay).Select(x => x.Turnover).FirstOrDefault());
                }

                if (salesPerHour.Extra03.PreviousStatistics.Select(x => x.Date.TimeOfDay).Contains(DateTime.Parse(storeData).TimeOfDay))
                {
                    result.Rows_03_two.Add(salesPerHour.Extra03.PreviousStatistics.Where(x => x.Date.TimeOfDay == DateTime.Parse(storeData).TimeOfDay).Select(x => x.Turnover).FirstOrDefault());
                }
            }

            // Extra 04
            foreach (var storeData in result.DateFrom_04)
            {
                if (salesPerHour.Extra04.Statistics.Select(x => x.Date.TimeOfDay).Contains(DateTime.Parse(storeData).TimeOfDay))
                {
                    result.Rows_04.Add(salesPerHour.Extra04.Statistics.Where(x => x.Date.TimeOfDay == DateTime.Parse(storeData).TimeOfDay).Select(x => x.Turnover).FirstOrDefault());
                }

                if (salesPerHour.Extra04.PreviousStatistics.Select(x => x.Date.TimeOfDay).Contains(DateTime.Parse(storeData).TimeOfDay))
                {
                    result.Rows_04_two.Add(salesPerHour.Extra04.PreviousStatistics.Where(x => x.Date.TimeOfDay == DateTime.Parse(storeData).TimeOfDay).Select(x => x.Turnover).FirstOrDefault());
                }
            }

            result.LocationString_01 = salesPerHour.DateFrom_01_string;
            result.LocationString_02 = salesPerHour.DateFrom_02_string;
            result.LocationString_03 = salesPerHour.DateFrom_03_string;
            result.LocationString_04 = salesPerHour.DateFrom_04_string;

            // Convert the Exchange Rate
            var storeCurrency = context.butikregister.Where(v => v.id == salesPerHour.StoreId).Select(x => new { kattbeteckning = x.kortnamn, valuta = x.region.land1.valutor.typ }).First();

            // Set the missing labels of DateFrom_02, DateFrom_03 etc.
            HelpClasses.SalesPerHourHelper.SetMissingLabels(result);

            // The image is drawn before the date, store and currency fields below are set, so it
            // cannot depend on them.
            var createdImage = ImageProcessor.CreateImage(result);

            result.DateFrom_01 = salesPerHour.DateFrom;
            result.DateTo_01 = salesPerHour.DateTo;
            result.Extra01DateFrom = salesPerHour.ExtraDateFrom;
            result.Extra01DateTo = salesPerHour.ExtraDateTo;
            result.Store = storeCurrency.kattbeteckning;
            result.StoreId = salesPerHour.StoreId;
            result.Currency = storeCurrency.valuta;

            return result;
        }
    }
}
