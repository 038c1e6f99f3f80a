namespace Audio_Demo_Project
{
    public partial class SiteMaster
    {
        protected global::System.Web.UI.WebControls.ContentPlaceHolder AudioHead;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl logUser;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolder1;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder FeaturedContent;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder MainBody;
    }
}
