// Stand-in for Microsoft.AspNet.FriendlyUrls, which is not served: only the members the portal
// calls. EnableFriendlyUrls routes an extensionless URL to the .aspx page of the same name and
// registers the "AspNet.FriendlyUrls.SwitchView" route, which keeps the chosen view (Mobile or
// Desktop) in a cookie and returns to ReturnUrl; IsMobileView reports that choice, else the
// browser's own kind.
using System.Web;
using System.Web.Routing;

namespace Microsoft.AspNet.FriendlyUrls
{
    public static class RouteCollectionExtensions
    {
        public static void EnableFriendlyUrls(this RouteCollection routes)
        {
            routes.Add("AspNet.FriendlyUrls.SwitchView", new Route("__FriendlyUrls_SwitchView/{newView}", new SwitchViewHandler()));
            routes.Add(new ExtensionlessRoute());
        }
    }

    class ExtensionlessRoute : RouteBase
    {
        public override RouteData GetRouteData(HttpContextBase httpContext)
        {
            string path = httpContext.Request.AppRelativeCurrentExecutionFilePath.TrimEnd('/');
            if (path.Length < 3 || VirtualPathUtility.GetExtension(path) != "") return null;
            string page = path + ".aspx";
            if (!System.Web.Hosting.HostingEnvironment.VirtualPathProvider.FileExists(page)) return null;
            return new RouteData(this, new PageRouteHandler(page));
        }

        public override VirtualPathData GetVirtualPath(RequestContext requestContext, RouteValueDictionary values)
        {
            return null;
        }
    }

    class SwitchViewHandler : IRouteHandler, IHttpHandler
    {
        public IHttpHandler GetHttpHandler(RequestContext requestContext) { return this; }
        public bool IsReusable { get { return true; } }

        public void ProcessRequest(HttpContext context)
        {
            string view = (string)context.Request.RequestContext.RouteData.Values["newView"];
            context.Response.Cookies.Add(new HttpCookie(Resolvers.WebFormsFriendlyUrlResolver.ViewCookie, view) { Path = "/" });
            string returnUrl = context.Request.QueryString["ReturnUrl"];
            context.Response.Redirect(string.IsNullOrEmpty(returnUrl) || !returnUrl.StartsWith("/") ? "~/" : returnUrl, false);
        }
    }
}

namespace Microsoft.AspNet.FriendlyUrls.Resolvers
{
    public class WebFormsFriendlyUrlResolver
    {
        internal const string ViewCookie = "FriendlyUrls.View";

        public static bool IsMobileView(HttpContextBase httpContext)
        {
            HttpCookie cookie = httpContext.Request.Cookies[ViewCookie];
            if (cookie != null && cookie.Value == "Mobile") return true;
            if (cookie != null && cookie.Value == "Desktop") return false;
            return httpContext.Request.Browser != null && httpContext.Request.Browser.IsMobileDevice;
        }
    }
}
