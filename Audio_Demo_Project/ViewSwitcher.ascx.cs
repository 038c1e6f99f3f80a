/*
 * Shows a link for switching between the mobile and desktop views. It works out the current and
 * alternate views for the request, then builds a URL on the view-switch route that returns to the
 * current page. If that route is not registered, the control hides itself and leaves SwitchUrl
 * unset.
 */
using Microsoft.AspNet.FriendlyUrls;
using Microsoft.AspNet.FriendlyUrls.Resolvers;
using System;
using System.Web;
using System.Web.Routing;

namespace Audio_Demo_Project
{
    public partial class ViewSwitcher : System.Web.UI.UserControl
    {
        protected string CurrentView { get; private set; }
        protected string AlternateView { get; private set; }
        protected string SwitchUrl { get; private set; }

        protected void Page_Load(object sender, EventArgs e)
        {
            bool isMobile = WebFormsFriendlyUrlResolver.IsMobileView(new HttpContextWrapper(Context));
            CurrentView = isMobile ? "Mobile" : "Desktop";
            AlternateView = isMobile ? "Desktop" : "Mobile";
            string switchRouteName = "AspNet.FriendlyUrls.SwitchView";
            if (RouteTable.Routes[switchRouteName] == null)
            {
                Visible = false;
                return;
            }
            // build url for switching views and preserve the ReturnUrl
            string switchUrl = GetRouteUrl(switchRouteName, new { newView = AlternateView });
            // The raw URL is URL-encoded so it survives as one query value; for example
            // /Events?x=1 becomes %2fEvents%3fx%3d1.
            switchUrl += "?ReturnUrl=" + HttpUtility.UrlEncode(Request.RawUrl);
            SwitchUrl = switchUrl;
        }
    }
}
