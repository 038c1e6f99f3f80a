/*
 * Mobile master page code-behind; its load handler does nothing.
 */
using System;
using System.Web.UI;

namespace Audio_Demo_Project
{
    public partial class Site_Mobile : MasterPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
