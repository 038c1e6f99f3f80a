namespace Audio_Demo_Project
{
    public partial class Audio_Event_ListDetail
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl logUser;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl spanEventTypes;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl spanReference;
    }
}
