// STAND-IN: RestSharp.Contrib.HttpUtility of old RestSharp lines, not in the RestSharp package used here.
namespace RestSharp.Contrib
{
    /// <summary>
    /// Stands in for RestSharp.Contrib.HttpUtility of old RestSharp lines: hands on to the framework's URL encoding.
    /// </summary>
    public static class HttpUtility
    {
        public static string UrlEncode(string str)
        {
            return System.Web.HttpUtility.UrlEncode(str);
        }
    }
}
