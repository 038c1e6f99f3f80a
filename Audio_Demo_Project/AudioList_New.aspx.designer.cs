namespace Audio_Demo_Project
{
    public partial class AudioList_New
    {
        protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolder1;
    }
}
