/*
 * Checks posted credentials against the business layer and reports "Success" or "Fail". On
 * success, the session key UserId receives the employee's UserRole, and the other pages test that
 * key for sign-in.
 */
using Audio_DemoProject.Business;
using Audio_DemoProject.ObjectLibrary;
using Newtonsoft.Json;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace Audio_Demo_Project
{
    public partial class Login : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {



        }

        [System.Web.Services.WebMethod(EnableSession = true)]
        public static string ValidateUser(CustomSearch arrdata)
        {

            // A new Login instance is created only to reach the instance method, which writes to
            // the session.
            if (new Login().CheckUserLogin(arrdata)==true)
            {
                return "Success";
            }
            else
            {
                return "Fail";
            }
        }

        private bool CheckUserLogin(CustomSearch objLogin)
        {
            BO businessLayer = new BO();
            EmployeeInfo credentials = new EmployeeInfo();
            credentials.Username = objLogin.param1;
            credentials.Password = objLogin.param2;
            EmployeeInfo employee = businessLayer.ValidateUser(credentials);
            // HasError false marks a match. If UserRole is null, the key is left unset, and later
            // session checks treat the user as signed out.
            if (employee.HasError == false)
            { Session["UserId"] = employee.UserRole; return true; }
            else
                return false;
        }
    }
}
