/*
 * Registers script bundles, OpenAuth providers and routes once at application startup; the end and
 * error handlers do nothing.
 */
using Audio_DemoProject;
using System;
using System.Web;
using System.Web.Optimization;
using System.Web.Routing;

namespace Audio_Demo_Project
{
    public class Global : HttpApplication
    {
        void Application_Start(object sender, EventArgs e)
        {
            // Code that runs on application startup
            BundleConfig.RegisterBundles(BundleTable.Bundles);
            AuthConfig.RegisterOpenAuth();
            RouteConfig.RegisterRoutes(RouteTable.Routes);
        }

        void Application_End(object sender, EventArgs e)
        {
        }

        void Application_Error(object sender, EventArgs e)
        {
        }

    }
}
