using System.Web;
using System.Web.Optimization;

namespace Audio_Demo_Project
{
    /// <summary>
    /// Pages reference these bundles by their "~/bundles/..." virtual paths.
    /// </summary>
    public class BundleConfig
    {
        /// <summary>
        /// Files are emitted in the order they are listed in Include.
        /// </summary>
        public static void RegisterBundles(BundleCollection bundles)
        {
            // Standard Web Forms client scripts, combined into one request when bundling is
            // enabled.
            bundles.Add(new ScriptBundle("~/bundles/WebFormsJs").Include(
                "~/Scripts/WebForms/WebForms.js",
                "~/Scripts/WebForms/WebUIValidation.js",
                "~/Scripts/WebForms/MenuStandards.js",
                "~/Scripts/WebForms/Focus.js",
                "~/Scripts/WebForms/GridView.js",
                "~/Scripts/WebForms/DetailsView.js",
                "~/Scripts/WebForms/TreeView.js",
                "~/Scripts/WebForms/WebParts.js"));

            // Order is very important for these files to work, they have explicit dependencies
            bundles.Add(new ScriptBundle("~/bundles/MsAjaxJs").Include(
                    "~/Scripts/WebForms/MsAjax/MicrosoftAjax.js",
                    "~/Scripts/WebForms/MsAjax/MicrosoftAjaxApplicationServices.js",
                    "~/Scripts/WebForms/MsAjax/MicrosoftAjaxTimer.js",
                    "~/Scripts/WebForms/MsAjax/MicrosoftAjaxWebForms.js"));

            // Use the Modernizr version of Scripts/modernizr-*.js to inspect the browser for HTML5 feature support
            bundles.Add(new ScriptBundle("~/bundles/modernizr").Include(
                    "~/Scripts/modernizr-*"));
        }
    }
}
