/*
 * Master page code-behind whose load handler does nothing.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace Audio_Demo_Project
{
    public partial class Site1 : MasterPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
