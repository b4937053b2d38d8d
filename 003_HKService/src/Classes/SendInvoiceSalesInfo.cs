/*
 * Reads invoice sales for one store through ZendeTra and posts them to the server's Sales/Post
 * endpoint in batches of 50. The constructor logs in once, and SendInvoiceSales logs in again
 * before each upload, while the logger keeps the client from construction for its own server
 * posts. GetLatestInvoice reads the server's last invoice number for the store as an int.
 */
using BRILEVIO.Models;
using RestSharp;
using System;
using System.Linq;
using ZendeTra;

namespace HKService.Classes
{
    class SendInvoiceSalesInfo
    {
        private readonly IZendeTra _brilevio;
        private readonly Store _store;
        private RestClient _restClient;
        private RestRequest _restRequest;
        private readonly ErrorLogger _el;
        private readonly ClientSettings _cs;
        private readonly ServerSettings _ss;
        private readonly HkLoginSettings _login;

        public SendInvoiceSalesInfo(Store store, ClientSettings cs, ServerSettings ss, HkLoginSettings login)
        {
            _store = store;
            _ss = ss;
            _login = login;
            _cs = cs;
            _restClient = HkLogin.CreateClient(_ss.WebDir, _login.UserName, _login.Password, _store.Id);
            _brilevio = new ZendeTra.ZendeTra(cs.Server, cs.Catalog, cs.Password);
            // If login failed, _restClient is null and this logger only writes to
            // InvoiceLogging.txt.
            _el = new ErrorLogger(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\PCKassaHKService\InvoiceLogging.txt", _restClient, _store.Id, _ss.LicenseKey);
        }

        public int GetLatestInvoice(int storeid)
        {
            var restRequest = new RestRequest(Method.GET);
            restRequest.Resource = string.Format("LastInvoice/?storeid={0}", storeid);
            restRequest.RequestFormat = DataFormat.Json;

            IRestResponse response = _restClient.Execute(restRequest);
            try
            {
                // The body must be a bare integer; other text makes Convert.ToInt32 throw, which
                // is rethrown with the raw content and store ID in the message.
                var recieptno = Convert.ToInt32(response.Content);
                return recieptno;
            }
            catch (Exception ex)
            {
                throw new Exception("Tried to parse last invoice with number: '" + response.Content + "' to int, FAILED (StoreID: + " + storeid + " ||| " + ex.Message);
            }
            
        }

        public void SendInvoiceSales(int invoiceNumber)
        {           
            try
            {
                var sales = _brilevio.GetInvoiceSales(invoiceNumber, _store);
                // Logs in afresh for the upload; a null result makes the Execute below throw,
                // which the catch logs.
                _restClient = HkLogin.CreateClient(_ss.WebDir, _login.UserName, _login.Password, _store.Id);

                if (sales != null && sales.Any())
                {
                    var page = 1;
                    var pageOfInvoices = sales.Page(page, 50).ToList();

                    // A page shorter than 50 is still sent and the loop stops at the first empty
                    // page, so 120 sales go as 50, 50 and 20.
                    while (pageOfInvoices.Count > 0)
                    {
                        _restRequest = new RestRequest { Method = Method.POST, Resource = "Sales/Post", RequestFormat = DataFormat.Json };
                        _restRequest.AddBody(pageOfInvoices);
                        IRestResponse resp = _restClient.Execute(_restRequest);
                        _el.LogInfo(resp.Content, _cs.DetailedLoggingEnabled);
                        // A failed page is only logged and the loop moves on, so later pages are
                        // still sent; this entry and the response text both depend on
                        // DetailedLoggingEnabled.
                        if (resp.ResponseStatus != ResponseStatus.Completed || (int)resp.StatusCode >= 400)
                            _el.LogError("Sales/Post failed for page " + page + " (StoreID: " + _store.Id + "): " + resp.StatusCode + " " + resp.ErrorMessage, _cs.DetailedLoggingEnabled);
                        page++;
                        pageOfInvoices = sales.Page(page, 50).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the caller cannot tell whether the upload
                // failed.
                _el.LogError(ex, "SendInvoiceSales", _cs.DetailedLoggingEnabled);
            }
        }
    }
}
