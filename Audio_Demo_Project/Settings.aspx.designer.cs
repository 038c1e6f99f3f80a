namespace Audio_Demo_Project
{
    public partial class Settings
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divServers;
    }
}
