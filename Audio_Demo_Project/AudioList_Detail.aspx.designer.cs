namespace Audio_Demo_Project
{
    public partial class AudioList_Detail
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.GridView gvSidecarFiles;

        protected global::System.Web.UI.WebControls.GridView GridView2;
    }
}
