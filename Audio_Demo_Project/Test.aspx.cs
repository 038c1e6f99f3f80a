/*
 * Page code-behind whose load handler does nothing.
 */
using System;
using System.Web.UI;

namespace Audio_Demo_Project
{
    public partial class Test : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
