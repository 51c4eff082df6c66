/*
 * On start, maps the single {controller}/{action} route, then registers the global event handlers
 * from the assemblies loaded by then.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Ixririo.GlobalHandling;

namespace Ixririo.Web
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}");
            GlobalEvents.RegisterAll();
        }
    }
}
