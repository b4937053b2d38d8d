using System.Web.Http;

namespace BRILEVIO.App_Start
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Resources without an action (login/, Session/, LastReciept/?storeid=) select by verb;
            // a second segment that is not a number names the action (Sales/Post, Store/Heartbeat).
            config.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{id}",
                new { id = RouteParameter.Optional }, new { id = @"\d*" });
            config.Routes.MapHttpRoute("ActionApi", "api/{controller}/{action}/{id}",
                new { id = RouteParameter.Optional });
        }
    }
}
