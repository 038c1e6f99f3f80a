/*
 * Exposes server settings to the page through the business layer: one method lists all settings,
 * one saves a posted setting and one fetches settings by userid. The two getters return DataSets
 * as JSON and rethrow failures with only their message. The save method instead returns the
 * exception message as its normal result, so a caller must tell success from failure by the text.
 */
using Audio_DemoProject.Business;
using Audio_DemoProject.ObjectLibrary;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;


namespace Audio_Demo_Project
{
    public partial class Settings : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        [System.Web.Services.WebMethod]
        public static string GetServerSetting()
        {
            BO businessLayer = new BO();
            DataSet dsData = new DataSet();
            try
            {
                dsData = businessLayer.GetServerSetting();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message.ToString());
            }
            return JsonConvert.SerializeObject(dsData);
        }


        /// <summary>
        /// An error here comes back as an ordinary return value rather than a thrown exception.
        /// </summary>
        [System.Web.Services.WebMethod]
        public static string ManageServerSetting(CommonServerSetting objUser)
        {
            BO businessLayer = new BO();
            string response = "";
            try
            {
                response = businessLayer.ManageServerSetting(objUser);
            }
            catch (Exception ex)
            {
                response = ex.Message.ToString();
            }

            return response;
        }

        [System.Web.Services.WebMethod]
        public static string GetServerSetting1(string userid)
        {
            BO businessLayer = new BO();
            DataSet dsData = new DataSet();
            try
            {
                dsData = businessLayer.GetServerSetting1(userid);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message.ToString());
            }
            return JsonConvert.SerializeObject(dsData);
        }
    }

}
