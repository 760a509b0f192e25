using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using DaltaVik.CustomerUI.Filter;

namespace DaltaVik.CustomerUI
{
    /// <summary>
    /// The portal's start: every action needs a signed-in user unless it allows anonymous access,
    /// pages may not be framed by other sites, and URLs are /Controller/Action/id with the
    /// dashboard as the home page.
    /// </summary>
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            GlobalFilters.Filters.Add(new AuthorizeAttribute());
            GlobalFilters.Filters.Add(new XFrameOptionFilter());

            RouteTable.Routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}",
                new { controller = "Gateway", action = "Index", id = UrlParameter.Optional });
        }
    }
}
