namespace Audio_Demo_Project
{
    public partial class EmployeeRegister
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divEmployee;
    }
}
