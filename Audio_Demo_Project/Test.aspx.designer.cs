namespace Audio_Demo_Project
{
    public partial class Test
    {
        protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolder1;
    }
}
