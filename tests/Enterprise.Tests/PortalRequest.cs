using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.SessionState;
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
    }
}
