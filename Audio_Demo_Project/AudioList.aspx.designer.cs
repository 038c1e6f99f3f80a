namespace Audio_Demo_Project
{
    public partial class AudioList
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl logUser;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.PlaceHolder phStoredRecordings;
    }
}
