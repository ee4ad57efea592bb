using System.Web.Http;

namespace Jalredex.TicketingSystem.API
{
    public static class WebApiConfig
    {
        /// <summary>
        /// Every action is reached as api/{controller}/{action}; arguments come from the query string
        /// or, for complex ones, the JSON body. Answers are JSON.
        /// </summary>
        public static void Register(HttpConfiguration config)
        {
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{action}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );

            config.Formatters.Remove(config.Formatters.XmlFormatter);
        }
    }
}
