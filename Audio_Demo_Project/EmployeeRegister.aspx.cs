/*
 * Backs the employee registration page. Page_Load sends requests without Session["UserId"] to the
 * login page. The three page methods throw unless the session is signed in, then call the business
 * layer and return either its DataSet as JSON or its response string. Each failure is rethrown as
 * a new Exception carrying only the original message.
 */
using Audio_DemoProject.Business;
using Audio_DemoProject.ObjectLibrary;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;


namespace Audio_Demo_Project
{
    public partial class EmployeeRegister : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Session["UserId"] != null)
            {
                string userId = Session["UserId"].ToString();
            }
            else
            {
                Response.Redirect("~/Login.aspx");
            }
        }

        /// <summary>
        /// Returns the full user list as JSON.
        /// </summary>
        [System.Web.Services.WebMethod(EnableSession = true)]
        public static string GetUserList()
        {
            if (HttpContext.Current.Session["UserId"] == null)
                throw new Exception("Please sign in.");
            BO businessLayer = new BO();
            DataSet dsData = new DataSet();
            try
            {
                dsData = businessLayer.GetUserList();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message.ToString());
            }
            return JsonConvert.SerializeObject(dsData);
        }

        /// <summary>
        /// Returns whatever string ManageUserRegistration produces for the posted employee,
        /// unchanged.
        /// </summary>
        [System.Web.Services.WebMethod(EnableSession = true)]
        public static string ManageUserReg(CommonEmployee objUser)
        {
            if (HttpContext.Current.Session["UserId"] == null)
                throw new Exception("Please sign in.");
            BO businessLayer = new BO();
            string response = "";
            try
            {
                response = businessLayer.ManageUserRegistration(objUser);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message.ToString());
            }

            return response;

        }


        /// <summary>
        /// Looks up users through the business layer's userid-based query and returns the DataSet
        /// as JSON.
        /// </summary>
        [System.Web.Services.WebMethod(EnableSession = true)]
        public static string GetUserList1(string userid)
        {
            if (HttpContext.Current.Session["UserId"] == null)
                throw new Exception("Please sign in.");
            BO businessLayer = new BO();
            DataSet dsData = new DataSet();
            try
            {
                dsData = businessLayer.GetUserList1(userid);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message.ToString());
            }
            return JsonConvert.SerializeObject(dsData);
        }

    }
}
