using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.SessionState;
using DaltaVik.CustomerUI;
using DaltaVik.CustomerUI.Controllers;

namespace Enterprise.Tests
{
    /// <summary>
    /// A portal request for the tests: an HttpContext with an empty ASP.NET session, and the
    /// company connection opened by the portal's own base controller.
    /// </summary>
    internal class PortalRequest : DGBaseController
    {
        public PortalRequest()
        {
            System.Web.HttpContext context = new System.Web.HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("test", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            System.Web.HttpContext.Current = context;
            // Mono's System.Web sends configuration reads made under an HttpContext to the web
            // configuration, which needs a hosted application; the tests read their App.config.
            typeof(ConfigurationManager).GetMethod("ChangeConfigurationSystem", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null,
                new[] { Activator.CreateInstance(typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem"), true) });
            InitLegacyEInfoState();
        }

        /// <summary>
        /// The controller as MVC hands it this request (a visitor not signed in), with the routes
        /// of the portal's start.
        /// </summary>
        public static T Controller<T>(T controller) where T : System.Web.Mvc.Controller
        {
            if (RouteTable.Routes.Count == 0)
            {
                typeof(MvcApplication).GetMethod("Application_Start", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new MvcApplication(), null);
            }
            System.Web.HttpContext.Current.User = new GenericPrincipal(new GenericIdentity(""), new string[0]);
            RequestContext request = new RequestContext(new Http(), new RouteData());
            controller.ControllerContext = new ControllerContext(request, controller);
            controller.Url = new UrlHelper(request, RouteTable.Routes);
            return controller;
        }

        // Mono's HttpResponse.ApplyAppPathModifier reads the web configuration, which needs a hosted
        // application; with session cookies it leaves the path as it is.
        private class Http : HttpContextWrapper
        {
            public Http() : base(System.Web.HttpContext.Current) { }
            public override HttpResponseBase Response => new PathResponse(System.Web.HttpContext.Current.Response);
            public override HttpRequestBase Request => new PageRequest(System.Web.HttpContext.Current.Request);
        }

        // A form is posted from the portal's own page.
        private class PageRequest : HttpRequestWrapper
        {
            public PageRequest(HttpRequest request) : base(request) { }
            public override Uri UrlReferrer => Url;
        }

        private class PathResponse : HttpResponseWrapper
        {
            public PathResponse(HttpResponse response) : base(response) { }
            public override string ApplyAppPathModifier(string virtualPath) => virtualPath;
        }
    }
}
