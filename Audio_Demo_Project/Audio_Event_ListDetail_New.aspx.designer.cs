namespace Audio_Demo_Project
{
    public partial class Audio_Event_ListDetail_New
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl spanEventTypes;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl spanReference;
        protected global::System.Web.UI.WebControls.HiddenField HdnReference;
        protected global::System.Web.UI.WebControls.HiddenField HdnSelectedEvents;
        protected global::System.Web.UI.WebControls.HiddenField HdnFtpAddress;
        protected global::System.Web.UI.WebControls.HiddenField HdnUsername;
        protected global::System.Web.UI.WebControls.HiddenField HdnPassword;
        protected global::System.Web.UI.WebControls.HiddenField HdnStartingDirectory;
    }
}
