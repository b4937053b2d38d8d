/*
 * Logs in to the web API with a GET to login/ carrying the username and URL-encoded password, and
 * the session comes back as cookies. Login returns just those cookies, while the CreateClient
 * overloads return a RestClient whose cookie container keeps the session for later calls. A login
 * answered with 200 but no cookie is retried three times with growing pauses that block the
 * calling thread, and callers must handle a null client when login does not succeed.
 */
using System;
using System.Net;
using RestSharp;
using RestSharp.Contrib;

namespace HKService.Classes
{
    public class HkLogin
    {
        public static CookieContainer Login(string webDir, string username, string password)
        {
            var restClient = new RestClient(webDir);

            var restRequest = new RestRequest(Method.GET)
            {
                Resource = "login/?username=" + username + "&password=" + HttpUtility.UrlEncode(password)
            };
            IRestResponse response = restClient.Execute(restRequest);

            var cookieContainer = new CookieContainer();
            // Cookies are copied whatever the status code, so a failed login returns an empty or
            // partial container rather than null.
            foreach (var restResponseCookie in response.Cookies)
            {
                cookieContainer.Add(new Cookie(restResponseCookie.Name, restResponseCookie.Value, restResponseCookie.Path, restResponseCookie.Domain));
            }
            return cookieContainer;
        }

        public static RestClient CreateClient(string webDir, string username, string password, int storeID)
        {
            var client = new RestClient(webDir);
            // This logger shares the client being built, so its error entries are also posted
            // through that client before a session exists.
            ErrorLogger el = new ErrorLogger(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\PCKassaHKService\WellaVexHKLog.txt", client, storeID, "");
            int retryCount = 0;

            // Giving the client a container makes it keep the session cookie from the login
            // response for all later requests.
            client.CookieContainer = new CookieContainer();
            var restRequest = new RestRequest(Method.GET)
            {
                Resource = "login/?username=" + username + "&password=" + HttpUtility.UrlEncode(password)
            };

            IRestResponse resp = client.Execute(restRequest);
            if (resp.StatusCode == HttpStatusCode.OK)
            {
                if (client.CookieContainer.Count > 0)
                {
                    return client;
                }

                while (retryCount < 3)
                {
                    retryCount++;
                    el.LogError(new Exception("HKLogin | CreateClient() | Could not create restclient. CookieContainer.Count was 0"), string.Format("Retry: {0}", retryCount), true);
                    // Waits 1, 2 and then 3 minutes, so three failed retries block for 6 minutes
                    // in total before null is returned.
                    System.Threading.Thread.Sleep(60000 * retryCount);

                    resp = client.Execute(restRequest);
                    if (resp.StatusCode == HttpStatusCode.OK && client.CookieContainer.Count > 0)
                    {
                        // Success after a retry is recorded through LogError with an empty
                        // exception, so it appears as an error entry.
                        el.LogError(new Exception(""), string.Format("RestClient created on retry: {0}", retryCount), true);
                        return client;
                    }
                }
            }

            // Reached both when the first status is not 200 and when all retries fail; the logged
            // content comes from the last response.
            el.LogError("Could not login to HK API: " + resp.Content, true);
            return null;
        }

        public static RestClient CreateClient(string webDir, string username, string password, string licenseKey)
        {
            var client = new RestClient(webDir);
            // Store ID 0 still passes the logger's non-negative check, so failures here are posted
            // to the server as well as written to the file.
            ErrorLogger el = new ErrorLogger(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\PCKassaHKService\WellaVexHKLog.txt", client, 0, licenseKey);
            int retryCount = 0;

            client.CookieContainer = new CookieContainer();
            var restRequest = new RestRequest(Method.GET)
            {
                Resource = "login/?username=" + username + "&password=" + HttpUtility.UrlEncode(password)
            };

            IRestResponse resp = client.Execute(restRequest);
            if (resp.StatusCode == HttpStatusCode.OK)
            {
                if (client.CookieContainer.Count > 0)
                {
                    return client;
                }

                while (retryCount < 3)
                {
                    retryCount++;
                    el.LogError(new Exception("HKLogin | CreateClient() | Could not create restclient. CookieContainer.Count was 0"), string.Format("Retry: {0}, Licenskey: '{1}'", retryCount, licenseKey), true);
                    System.Threading.Thread.Sleep(60000 * retryCount);

                    resp = client.Execute(restRequest);
                    if (resp.StatusCode == HttpStatusCode.OK && client.CookieContainer.Count > 0)
                    {
                        el.LogError(new Exception(""), string.Format("RestClient created on retry: {0} (LicenseKey: '{1}')", retryCount, licenseKey), true);
                        return client;
                    }
                }
            }
            else
            {
                // Unlike the store-ID overload, running out of retries returns null with no final
                // entry; only a non-200 first response is logged here.
                el.LogError("Call to login controller failed, could not create client. StatusCode: " + resp.StatusCode, true);
            }

            return null;
        }
    }
}
