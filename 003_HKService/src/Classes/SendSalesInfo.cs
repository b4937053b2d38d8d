/*
 * Reads receipts for one store through ZendeTra, starting from a given receipt number, and posts
 * them to Sales/Post in batches of 50 while logging progress to SalesLogging.txt. GetLatestReciept
 * reads the server's last receipt number for the store as an int. Unlike the invoice upload, a
 * page that fails stops the run and the exception is rethrown to the caller, so pages already sent
 * stay sent and the rest are not sent.
 */
using System;
using System.Linq;
using BRILEVIO.Models;
using RestSharp;
using ZendeTra;

namespace HKService.Classes
{
    class SendSalesInfo
    {
        private readonly IZendeTra _brilevio;
        private readonly Store _store;
        private RestClient _restClient;
        private RestRequest _restRequest;
        private readonly ErrorLogger _el;
        private readonly ClientSettings _cs;
        private readonly ServerSettings _ss;
        private readonly HkLoginSettings _login;

        public SendSalesInfo(Store store, ClientSettings cs, ServerSettings ss, HkLoginSettings login)
        {
            _store = store;
            _ss = ss;
            _login = login;
            _cs = cs;
            _restClient = HkLogin.CreateClient(_ss.WebDir, _login.UserName, _login.Password, _store.Id);
            _brilevio = new ZendeTra.ZendeTra(cs.Server, cs.Catalog, cs.Password);
            // Built with the constructor's client; the re-login in SendSales does not change where
            // this logger posts.
            _el = new ErrorLogger(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\PCKassaHKService\SalesLogging.txt", _restClient, _store.Id, _ss.LicenseKey);
        }

        public int GetLatestReciept(int storeid)
        {
            var restRequest = new RestRequest
            {
                Method = Method.GET,
                Resource = string.Format("LastReciept/?storeid={0}", storeid),
                RequestFormat = DataFormat.Json
            };

            IRestResponse response = _restClient.Execute(restRequest);
            try
            {
                // A non-numeric body throws and is rewrapped with the raw content and store ID; a
                // null client throws at the Execute above, before parsing.
                var recieptno = Convert.ToInt32(response.Content);
                return recieptno;
            }
            catch (Exception ex)
            {
                throw new Exception("Tried to parse last reciept with number: '" + response.Content + "' to int, FAILED (StoreID: + " + storeid + " ||| " + ex.Message);
            }
            
        }

        public void SendSales(int recieptNumber)
        {
            var page = 1;
            try
            {
                _el.LogInfo(string.Format("Starting sync of reciepts from number {0}...", recieptNumber), _cs.DetailedLoggingEnabled);

                var sales = _brilevio.GetReciepts(recieptNumber, _store);

                _el.LogInfo(string.Format("Found {0} reciepts.", sales.Count), _cs.DetailedLoggingEnabled);

                // Logs in again before uploading; if this returns null, the first Execute throws
                // and the run is logged and rethrown.
                _restClient = HkLogin.CreateClient(_ss.WebDir, _login.UserName, _login.Password, _store.Id);                
                var pageOfInvoices = sales.Page(page, 50).ToList();

                while (pageOfInvoices.Count > 0)
                {
                    _restRequest = new RestRequest { Method = Method.POST, Resource = "Sales/Post", RequestFormat = DataFormat.Json };
                    _restRequest.AddBody(pageOfInvoices);
                    IRestResponse resp = _restClient.Execute(_restRequest);

                    // The first number is page times 50, so with 120 receipts the log shows
                    // 50/120, 100/120 and then 150/120.
                    _el.LogInfo(string.Format("({0}/{1}): {2}", page*50, sales.Count(), resp.Content), _cs.DetailedLoggingEnabled);
                    // Any status outside 200–299, or a request that did not complete, throws here
                    // and stops the remaining pages.
                    if (resp.ResponseStatus != ResponseStatus.Completed || (int)resp.StatusCode < 200 || (int)resp.StatusCode >= 300)
                        throw new Exception(string.Format("Sending page {0} of reciepts FAILED (Status: {1} {2}): {3} {4}", page, resp.ResponseStatus, resp.StatusCode, resp.ErrorMessage, resp.Content));

                    page++;
                    pageOfInvoices = sales.Page(page, 50).ToList();
                }

            } 
            catch (Exception ex)
            {
                // Logged under LoggingEnabled rather than DetailedLoggingEnabled, then rethrown by
                // the bare throw with its stack trace intact.
                _el.LogError(ex, "Error sending sales (SendSales).", _cs.LoggingEnabled);
                throw;
            }            
        }
    }
}
