/*
 * Turns on friendly URLs, so pages answer without their .aspx extension.
 */
using System.Web.Routing;
using Microsoft.AspNet.FriendlyUrls;

namespace Audio_Demo_Project
{
    public static class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.EnableFriendlyUrls();
        }
    }
}
