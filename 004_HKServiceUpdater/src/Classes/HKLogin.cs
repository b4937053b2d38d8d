/*
 * Signs in to the web service with a GET on the login resource and returns a RestClient holding
 * the session cookies, or null. A login that answers OK but sets no cookie is retried up to three
 * times with growing pauses, and each retry is logged.
 */
using System.Net;
using RestSharp;
using RestSharp.Contrib;
using System.Threading;

namespace HKServiceUpdater.Classes
{
    class HKLogin
    {
        public static RestClient CreateClient(string webDir, string username, string password, string licenseKey)
        {
            var client = new RestClient(webDir);
            var i = 0;

            client.CookieContainer = new CookieContainer();
            var request = new RestRequest(Method.GET);
            // Only the password is URL-encoded; the username goes into the query as given.
            request.Resource = "login/?username=" + username + "&password=" + HttpUtility.UrlEncode(password);

            var response = client.Execute(request);
            // A first response that is not OK returns null at once, with no retry.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                if (client.CookieContainer.Count > 0)
                    return client;

                while (i < 3)
                {
                    i++;
                    // Only to the file: sending it to the server would sign in again through here.
                    ErrorLogger.LogError(string.Format("Retry: {0}", i),
                        new System.Exception("CreateClient() | Could not create restclient. CookieContainer.Count was 0"), false);
                    // Waits 60, then 120, then 180 seconds, so a client that never gets a cookie
                    // blocks about six minutes before null is returned.
                    Thread.Sleep(60000*i);
                    response = client.Execute(request);
                    if (response.StatusCode == HttpStatusCode.OK)
                        if (client.CookieContainer.Count > 0)
                            return client;
                }
            }
            return null;
        }
    }
}
