/*
 * Serves sales statistics for cash-register receipts as HTTP GET actions. Every action follows one
 * path. It resolves the caller from the token through the shared CurrentUsers map and loads sale
 * lines through DetailedStatisticsSQL for a date range and a set of store ids. It maps each line
 * into a RawStatistics with derived turnover and margin, then folds those into a single
 * StatisticsGroup holding period totals and one row per receipt. The variants differ only in which
 * query they run, which extra line fields they map and whether they check the requested store
 * against the caller's stores, and each returns a list holding exactly one group.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Transactions;
using System.Web.Http;
using BRILEVIO.Classes;
using BRILEVIO.Enumarble;
using BRILEVIO.Models;
using BRILEVIO.Models.SQL;

namespace BRILEVIO.Controllers
{
  /// <summary>
  /// Holds no fields, so request state lives in locals and the actions share only the global user
  /// map and the SQL helper.
  /// </summary>
  public class DetailedStatisticsController : ApiController
  {
    /// <summary>
    /// Fetch basic sales informations from the system.
    /// </summary>
    /// <example>
    /// GET /api/DetailedStatistics?from=2012-11-08&to=2013-10-01&token=...
    /// </example>
    [HttpGet]
    public List<StatisticsGroup<DetailedStatisticsResponseContract>> Fetch(string from, string to, string token) 
    {
      // The token selects the logged-in user entry. Its StoreIds list is the only store scope this
      // action applies, since it takes no store parameter.
      var us = PCKassaHK.Models.GlobalSettingShared.I.User.CurrentUsers[token];
      // Store ids go to the query as strings, whereas the single-store variants pass an int array.
      var db = DetailedStatisticsSQL.Fetch(from, to, us.StoreIds.Select(x => x.ToString()));
      var st = new List<RawStatistics>();


      foreach (var s in db)
      {
        // Turnover is net amount times the absolute quantity, so the line's sign comes only from
        // nettobelopp: nettobelopp 50 with antal -2 gives Turnover 100. Margin subtracts C2 from
        // that same product, e.g. 100 - 60 = 40. Amount keeps the signed quantity for the refund
        // split below.
        var rs = new RawStatistics
                   {
                     Turnover = s.nettobelopp*System.Math.Abs(s.antal),
                     Margin = (s.nettobelopp*System.Math.Abs(s.antal)) - s.C2,
                     Amount = s.antal,
                     BuyPrice = s.C2,
                     Discounted = s.rabatt,
                     RegionId = s.regionid,
                     StoreId = s.butiksid,
                     RecieptId = s.kvittonr,
                     TerminalId = s.terminalid,
                     CashierId = s.sign,
                     Date = s.kassadatum
                   };              
        st.Add(rs);                     
      }

      #region Grouperings
          // Period totals are summed over every mapped line rather than over receipt rows, so
          // SalesTurnover equals the sum of the rows' SalesTurnover. With no lines both sums are 0
          // and Rows ends up empty, but the group is still returned.
          var group = new StatisticsGroup<DetailedStatisticsResponseContract>
            {
              SalesTurnover = st.Sum(x => x.Turnover),
              SalesMargin = st.Sum(x => x.Margin)
            };

          // Grouping by receipt
          var rows = new List<DetailedStatisticsResponseContract>();
          // GroupBy keeps keys in the order they first appear, so sorting first yields rows in
          // ascending receipt id. Every group holds at least one line, which the Aggregate calls
          // below rely on, since Aggregate without a seed throws on an empty sequence.
          foreach (var a in st.OrderBy(x => x.RecieptId).GroupBy(x => x.RecieptId))
          {
            // Date and RegionId come from the line with the latest Date, and on equal dates the
            // comparison keeps the later line in the sequence. StoreId, TerminalId and CashierId
            // are each a separate maximum, so they may come from different lines. Amount sums only
            // positive quantities and Refund only negative ones: quantities 2, -1 and 3 give
            // Amount 5 and Refund -1.
            rows.Add(new DetailedStatisticsResponseContract
                    {
                      Date = a.Aggregate((i1, i2) => i1.Date > i2.Date ? i1 : i2).Date,
                      RecieptId = a.Key,
                      Refund = a.Where(w => w.Amount < 0).Sum(x => x.Amount),
                      SalesTurnover = a.Sum(x => x.Turnover),
                      ValidExchangeRate = a.All(x => x.ValidExchangeRate),
                      Amount = a.Where(w => w.Amount > 0).Sum(x => x.Amount),
                      Discounted = a.Sum(x => x.Discounted),
                      RegionId = a.Aggregate((i1, i2) => i1.Date > i2.Date ? i1 : i2).RegionId,
                      StoreId = a.Max(x => x.StoreId),
                      TerminalId = a.Max(x => x.TerminalId),
                      CashierId = a.Max(x => x.CashierId)
                    });
          }
          // Rows are attached after the loop, so the group is complete before it is wrapped in the
          // response list.
          group.Rows = rows;
      #endregion

      var response = new List<StatisticsGroup<DetailedStatisticsResponseContract>>();

      response.Add(group);
      return response;
    }

    [HttpGet]
    public List<StatisticsGroup<DetailedStatisticsResponseContract>> FetchCashierDetails(string from, string to, string store, string token)
    {
      // Delegates unchanged, so any change to the PC logic also shows up through this action.
      return FetchCashierDetailsPC(from, to, store, token);
    }

    public List<StatisticsGroup<DetailedStatisticsResponseContract>> FetchCashierDetailsPC(string from, string to, string store, string token)
    {
      var us = PCKassaHK.Models.GlobalSettingShared.I.User.CurrentUsers[token];
      // int.Parse throws on a non-numeric store before any query runs. A parsed id missing from
      // the user's StoreIds ends the request with 403 Forbidden.
      if (!us.StoreIds.Contains(int.Parse(store)))
        throw new HttpResponseException(HttpStatusCode.Forbidden);
      // Same query as Fetch, narrowed to the one store that passed the check.
      var db = DetailedStatisticsSQL.Fetch(from, to, new []{int.Parse(store)});
      var st = new List<RawStatistics>();


      foreach (var s in db)
      {
        var rs = new RawStatistics
        {
          Turnover = s.nettobelopp * System.Math.Abs(s.antal),
          Margin = (s.nettobelopp * System.Math.Abs(s.antal)) - s.C2,
          Amount = s.antal,
          BuyPrice = s.C2,
          Discounted = s.rabatt,
          RegionId = s.regionid,
          StoreId = s.butiksid,
          RecieptId = s.kvittonr,
          TerminalId = s.terminalid,
          CashierId = s.sign,
          Date = s.kassadatum
        };
        st.Add(rs);
      }

      #region Grouperings
      var group = new StatisticsGroup<DetailedStatisticsResponseContract>
      {
        SalesTurnover = st.Sum(x => x.Turnover),
        SalesMargin = st.Sum(x => x.Margin)
      };

      // Grouping by receipt
      var rows = new List<DetailedStatisticsResponseContract>();
      // Per-receipt grouping is a separate copy of the one in Fetch, so an edit here does not
      // reach the other actions.
      foreach (var a in st.OrderBy(x => x.RecieptId).GroupBy(x => x.RecieptId))
      {
        rows.Add(new DetailedStatisticsResponseContract
        {
          Date = a.Aggregate((i1, i2) => i1.Date > i2.Date ? i1 : i2).Date,
          RecieptId = a.Key,
          Refund = a.Where(w => w.Amount < 0).Sum(x => x.Amount),
          SalesTurnover = a.Sum(x => x.Turnover),
          ValidExchangeRate = a.All(x => x.ValidExchangeRate),
          Amount = a.Where(w => w.Amount > 0).Sum(x => x.Amount),
          Discounted = a.Sum(x => x.Discounted),
          RegionId = a.Aggregate((i1, i2) => i1.Date > i2.Date ? i1 : i2).RegionId,
          StoreId = a.Max(x => x.StoreId),
          TerminalId = a.Max(x => x.TerminalId),
          CashierId = a.Max(x => x.CashierId)
        });
      }
      group.Rows = rows;
      #endregion

      var response = new List<StatisticsGroup<DetailedStatisticsResponseContract>>();

      response.Add(group);
      return response;
    }

    [HttpGet]
    private List<StatisticsGroup<DetailedStatisticsResponseContract>> FetchCashierDetailsHK(string from, string to, string store, string token)
    {
      var us = PCKassaHK.Models.GlobalSettingShared.I.User.CurrentUsers[token];
      // Runs the HK query with the connection string read from the EConnectionString app setting
      // and passes the token through to it.
      var db = DetailedStatisticsSQL.FetchCashierDetailsHK(from, to, new[] { int.Parse(store) }, token, ConfigurationManager.AppSettings["EConnectionString"]);
      var st = new List<RawStatistics>();


      foreach (var s in db)
      {
        // Derives turnover and margin exactly as the other variants do; only the property order
        // differs.
        var rs = new RawStatistics
        {
          Date = s.kassadatum,
          RecieptId = s.kvittonr,
          CashierId = s.sign,
          Discounted = s.rabatt,
          Margin = (s.nettobelopp * System.Math.Abs(s.antal)) - s.C2,
          Turnover = s.nettobelopp * System.Math.Abs(s.antal),
          Amount = s.antal,
          BuyPrice = s.C2,
          RegionId = s.regionid,
          StoreId = s.butiksid,
          TerminalId = s.terminalid,
        };
        st.Add(rs);
      }

      #region Grouperings
      var group = new StatisticsGroup<DetailedStatisticsResponseContract>
      {
        SalesTurnover = st.Sum(x => x.Turnover),
        SalesMargin = st.Sum(x => x.Margin)
      };

      // Grouping by receipt
      var rows = new List<DetailedStatisticsResponseContract>();
      foreach (var a in st.OrderBy(x => x.RecieptId).GroupBy(x => x.RecieptId))
      {
        rows.Add(new DetailedStatisticsResponseContract
        {
          Date = a.Aggregate((i1, i2) => i1.Date > i2.Date ? i1 : i2).Date,
          RecieptId = a.Key,
          Refund = a.Where(w => w.Amount < 0).Sum(x => x.Amount),
          SalesTurnover = a.Sum(x => x.Turnover),
          ValidExchangeRate = a.All(x => x.ValidExchangeRate),
          Amount = a.Where(w => w.Amount > 0).Sum(x => x.Amount),
          Discounted = a.Sum(x => x.Discounted),
          RegionId = a.Aggregate((i1, i2) => i1.Date > i2.Date ? i1 : i2).RegionId,
          StoreId = a.Max(x => x.StoreId),
          TerminalId = a.Max(x => x.TerminalId),
          CashierId = a.Max(x => x.CashierId)
        });
      }
      group.Rows = rows;
      #endregion

      var response = new List<StatisticsGroup<DetailedStatisticsResponseContract>>();

      response.Add(group);
      return response;
    }

    [HttpGet]
    public List<StatisticsGroup<DetailedStatisticsResponseContract>> FetchCashierDetailsRentato(string from, string to, string store, string token)
    {
      var us = PCKassaHK.Models.GlobalSettingShared.I.User.CurrentUsers[token];
      // Same store check as the PC variant, applied before the Rentato query runs.
      if (!us.StoreIds.Contains(int.Parse(store)))
        throw new HttpResponseException(HttpStatusCode.Forbidden);
      var db = DetailedStatisticsSQL.FetchCashierDetailsRentato(from, to, new[] { int.Parse(store) }, token, ConfigurationManager.AppSettings["EConnectionString"]);
      var st = new List<RawStatistics>();


      foreach (var s in db)
      {
        // Besides the shared fields, adds ArticlePrice, BuyPriceNetto, ArticleNr, ArticleColour
        // and ArticleSize from the Rentato row.
        var rs = new RawStatistics
        {
          Date = s.kassadatum,
          RecieptId = s.kvittonr,
          CashierId = s.sign,
          Discounted = s.rabatt,
          Margin = (s.nettobelopp * System.Math.Abs(s.antal)) - s.C2,
          Turnover = s.nettobelopp * System.Math.Abs(s.antal),
          Amount = s.antal,
          BuyPrice = s.C2,
          RegionId = s.regionid,
          StoreId = s.butiksid,
          TerminalId = s.terminalid,
          ArticlePrice = s.pris,
          BuyPriceNetto = s.C2NettoRabattExVat,
          ArticleNr = s.artId,
          ArticleColour = s.blocket,
          ArticleSize = s.delblock,
        };
        st.Add(rs);
      }

      #region Grouperings
      var group = new StatisticsGroup<DetailedStatisticsResponseContract>
      {
        SalesTurnover = st.Sum(x => x.Turnover),
        SalesMargin = st.Sum(x => x.Margin)
      };

      // Grouping by receipt
      var rows = new List<DetailedStatisticsResponseContract>();
      foreach (var a in st.OrderBy(x => x.RecieptId).GroupBy(x => x.RecieptId))
      {
        rows.Add(new DetailedStatisticsResponseContract
        {
          Date = a.Aggregate((i1, i2) => i1.Date > i2.Date ? i1 : i2).Date,
          RecieptId = a.Key,
          Refund = a.Where(w => w.Amount < 0).Sum(x => x.Amount),
          SalesTurnover = a.Sum(x => x.Turnover),
          ValidExchangeRate = a.All(x => x.ValidExchangeRate),
          Amount = a.Where(w => w.Amount > 0).Sum(x => x.Amount),
          Discounted = a.Sum(x => x.Discounted),
          RegionId = a.Aggregate((i1, i2) => i1.Date > i2.Date ? i1 : i2).RegionId,
          StoreId = a.Max(x => x.StoreId),
          TerminalId = a.Max(x => x.TerminalId),
          CashierId = a.Max(x => x.CashierId)
        });
      }
      group.Rows = rows;
      #endregion

      var response = new List<StatisticsGroup<DetailedStatisticsResponseContract>>();

      response.Add(group);
      return response;
    }

    [HttpGet]
    public List<StatisticsGroup<DetailedStatisticsResponseContract>> FetchDetailsHK(string from, string to, string store, string token)
    {
      // Everything below runs inside an ambient transaction with ReadUncommitted isolation and a
      // one-hour timeout. Connections opened inside it that enlist take on that isolation. The
      // scope is disposed when the method returns or throws, including on the Forbidden exception.
      using (var scope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = IsolationLevel.ReadUncommitted, Timeout = new System.TimeSpan(1, 0, 0) }))
      {
        // Stage markers go to ToSlowLog at start, before the mapping loop, before grouping and at
        // the end.
        ToSlowLog.I.Save("DetailedStatistics Controller START");
        var us = PCKassaHK.Models.GlobalSettingShared.I.User.CurrentUsers[token];
        if (!us.StoreIds.Contains(int.Parse(store)))
          throw new HttpResponseException(HttpStatusCode.Forbidden);
        // Uses the HK query shared with FetchCashierDetailsHK, here only after the store check
        // above.
        var db = DetailedStatisticsSQL.FetchCashierDetailsHK(from, to, new[] { int.Parse(store) }, token, ConfigurationManager.AppSettings["EConnectionString"]);
        List<RawStatistics> st = new List<RawStatistics>();
        ToSlowLog.I.Save("before for cycle");
        foreach (var s in db)
        {
          // Adds PrintCounter from the query row to the shared fields.
          var rs = new RawStatistics
                     {
                       Date = s.kassadatum,
                       RecieptId = s.kvittonr,
                       CashierId = s.sign,
                       Discounted = s.rabatt,
                       Margin = (s.nettobelopp * System.Math.Abs(s.antal)) - s.C2,
                       Turnover = s.nettobelopp * System.Math.Abs(s.antal),
                       Amount = s.antal,
                       BuyPrice = s.C2,
                       RegionId = s.regionid,
                       StoreId = s.butiksid,
                       TerminalId = s.terminalid,
                       PrintCounter = s.printCounter
                     };
          st.Add(rs);
        }

        ToSlowLog.I.Save("Groupings start");
        #region Grouperings
        var group = new StatisticsGroup<DetailedStatisticsResponseContract>
                      {
                        SalesTurnover = st.Sum(x => x.Turnover),
                        SalesMargin = st.Sum(x => x.Margin)
                      };

        // Grouping by receipt
        var rows = new List<DetailedStatisticsResponseContract>();
        // Receipt grouping matches the other actions field for field.
        foreach (var a in st.OrderBy(x => x.RecieptId).GroupBy(x => x.RecieptId))
        {
          rows.Add(new DetailedStatisticsResponseContract
                     {
                       Date = a.Aggregate((i1, i2) => i1.Date > i2.Date ? i1 : i2).Date,
                       RecieptId = a.Key,
                       Refund = a.Where(w => w.Amount < 0).Sum(x => x.Amount),
                       SalesTurnover = a.Sum(x => x.Turnover),
                       ValidExchangeRate = a.All(x => x.ValidExchangeRate),
                       Amount = a.Where(w => w.Amount > 0).Sum(x => x.Amount),
                       Discounted = a.Sum(x => x.Discounted),
                       RegionId = a.Aggregate((i1, i2) => i1.Date > i2.Date ? i1 : i2).RegionId,
                       StoreId = a.Max(x => x.StoreId),
                       TerminalId = a.Max(x => x.TerminalId),
                       CashierId = a.Max(x => x.CashierId)
                     });
        }
        group.Rows = rows;
        #endregion

        var response = new List<StatisticsGroup<DetailedStatisticsResponseContract>>();

        response.Add(group);
        ToSlowLog.I.Save("DetailedStatistics Controller END");
        return response;
      }
    }

    /// <summary>
    /// Has no [HttpGet] attribute, unlike the other public actions here. Otherwise it follows the
    /// Rentato path with a different set of mapped fields.
    /// </summary>
    public List<StatisticsGroup<DetailedStatisticsResponseContract>> FetchDetailsRentato(string from, string to, string store, string token)
    {
      var us = PCKassaHK.Models.GlobalSettingShared.I.User.CurrentUsers[token];
      if (!us.StoreIds.Contains(int.Parse(store)))
        throw new HttpResponseException(HttpStatusCode.Forbidden);
      // Reuses the cashier-details Rentato query after the same store check.
      var db = DetailedStatisticsSQL.FetchCashierDetailsRentato(from, to, new[] { int.Parse(store) }, token, ConfigurationManager.AppSettings["EConnectionString"]);
      var st = new List<RawStatistics>();


      foreach (var s in db)
      {
        // IsReturnedArticle is true only when avitemkod equals 1. No ArticlePrice or BuyPriceNetto
        // is mapped in this variant.
        var rs = new RawStatistics
        {
          Date = s.kassadatum,
          RecieptId = s.kvittonr,
          CashierId = s.sign,
          Discounted = s.rabatt,
          Margin = (s.nettobelopp * System.Math.Abs(s.antal)) - s.C2,
          Turnover = s.nettobelopp * System.Math.Abs(s.antal),
          Amount = s.antal,
          BuyPrice = s.C2,
          RegionId = s.regionid,
          StoreId = s.butiksid,
          TerminalId = s.terminalid,
          ArticleNr = s.artId,
          ArticleColour = s.blocket,
          ArticleSize = s.delblock,
          IsReturnedArticle = s.avitemkod == 1
        };
        st.Add(rs);
      }

      #region Grouperings
      var group = new StatisticsGroup<DetailedStatisticsResponseContract>
      {
        SalesTurnover = st.Sum(x => x.Turnover),
        SalesMargin = st.Sum(x => x.Margin)
      };

      // Grouping by receipt
      var rows = new List<DetailedStatisticsResponseContract>();
      // Grouping reads none of the article fields or the return flag, so rows equal those of
      // FetchCashierDetailsRentato for the same lines.
      foreach (var a in st.OrderBy(x => x.RecieptId).GroupBy(x => x.RecieptId))
      {
        rows.Add(new DetailedStatisticsResponseContract
        {
          Date = a.Aggregate((i1, i2) => i1.Date > i2.Date ? i1 : i2).Date,
          RecieptId = a.Key,
          Refund = a.Where(w => w.Amount < 0).Sum(x => x.Amount),
          SalesTurnover = a.Sum(x => x.Turnover),
          ValidExchangeRate = a.All(x => x.ValidExchangeRate),
          Amount = a.Where(w => w.Amount > 0).Sum(x => x.Amount),
          Discounted = a.Sum(x => x.Discounted),
          RegionId = a.Aggregate((i1, i2) => i1.Date > i2.Date ? i1 : i2).RegionId,
          StoreId = a.Max(x => x.StoreId),
          TerminalId = a.Max(x => x.TerminalId),
          CashierId = a.Max(x => x.CashierId)
        });
      }
      group.Rows = rows;
      #endregion

      var response = new List<StatisticsGroup<DetailedStatisticsResponseContract>>();

      response.Add(group);
      return response;
    }
  }
}
