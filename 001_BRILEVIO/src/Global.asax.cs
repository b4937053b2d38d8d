/*
 * ASP.NET application entry point that applies the Web API configuration once, when the
 * application starts.
 */
using System.Web;
using System.Web.Http;
using BRILEVIO.App_Start;

namespace BRILEVIO
{
    public class WebApiApplication : HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(WebApiConfig.Register);
        }
    }
}
