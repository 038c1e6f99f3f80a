namespace Audio_Demo_Project
{
    public partial class Audio_Event_ListDetail_New
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl Span3;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl Span1;
        protected global::System.Web.UI.WebControls.HiddenField HiddenField1;
        protected global::System.Web.UI.WebControls.HiddenField input_hidden_field;
        protected global::System.Web.UI.WebControls.HiddenField HdnFtpAddress;
        protected global::System.Web.UI.WebControls.HiddenField HdnUsername;
        protected global::System.Web.UI.WebControls.HiddenField HdnPassword;
        protected global::System.Web.UI.WebControls.HiddenField HdnStartingDirectory;
    }
}
