/*
 * After each action result runs, adds an X-Frame-Options SAMEORIGIN header, allowing only
 * same-origin framing.
 */
using System.Web.Mvc;

namespace DaltaVik.CustomerUI.Filter
{
    public class XFrameOptionFilter : ActionFilterAttribute
    {
        public override void OnResultExecuted(ResultExecutedContext filterContext)
        {
            filterContext.HttpContext.Response.AddHeader("X-Frame-Options", "SAMEORIGIN");
        }
    }
}
