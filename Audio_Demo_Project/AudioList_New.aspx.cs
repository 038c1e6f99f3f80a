/*
 * Lets signed-in users browse sidecar XML files from a configured folder. Page_Load sends visitors
 * with no UserId in session to Login.aspx. The page method BindXMlDataToList returns the Preamble
 * entries of each file as JSON, filling the columns in the positional order that
 * AddDataTableColumns sets.
 */
using Audio_DemoProject.Business;
using Audio_DemoProject.ObjectLibrary;
using Newtonsoft.Json;
using System;
using System.Data;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

namespace Audio_Demo_Project
{
    public partial class AudioList_New : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Response.Redirect with one argument ends the response, so nothing further runs for
            // visitors without a session UserId.
            if (Session["UserId"] != null)
            {
                Session["UserId"].ToString();
            }
            else
            {
                Response.Redirect("~/Login.aspx");
            }
        }

        /// <summary>
        /// Same shape as the AudioList table, but with TaskName, PAD1 and PAD2 in place of Title,
        /// Artist and Album; the Group element fills Group, and Reference is repeated in
        /// btnReference.
        /// </summary>
        private static void AddDataTableColumns(DataTable dtFileInfo)
        {
            dtFileInfo.Columns.Add("WriteTime");
            dtFileInfo.Columns.Add("UserDomain");
            dtFileInfo.Columns.Add("TaskName");
            dtFileInfo.Columns.Add("PAD1");
            dtFileInfo.Columns.Add("PAD2");
            dtFileInfo.Columns.Add("Group");
            dtFileInfo.Columns.Add("Reference");
            dtFileInfo.Columns.Add("Expiration");
            dtFileInfo.Columns.Add("AudioFileSpec");
            dtFileInfo.Columns.Add("btnReference");
        }

        /// <summary>
        /// EnableSession is needed for HttpContext.Current.Session to be populated inside a page
        /// method; the sign-in check throws before the try, so its message reaches the caller
        /// unchanged.
        /// </summary>
        [System.Web.Services.WebMethod(EnableSession = true)]
        public static string BindXMlDataToList()
        {
            if (HttpContext.Current.Session["UserId"] == null)
                throw new Exception("Please sign in.");
            DataSet ds = new DataSet();
            DataTable dtFileInfo = new DataTable();
            AddDataTableColumns(dtFileInfo);

            // BrowseFolder comes from appSettings and is mapped to a physical path; a missing key
            // throws NullReferenceException here, outside the try. AudioFileSpec values still get
            // the /Upload/ prefix whichever folder is browsed.
            DirectoryInfo info = new DirectoryInfo(HttpContext.Current.Server.MapPath(System.Configuration.ConfigurationManager.AppSettings["BrowseFolder"].ToString()));
            string fileSpecG = "";
            try
            {
                FileInfo[] files = info.GetFiles("*.xml");
                foreach (FileInfo file in files)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(file.FullName);
                    XmlNodeList nodeList = doc.SelectSingleNode("/sidecar").SelectNodes("Preamble");
                    foreach (XmlNode node in nodeList)
                    {
                        fileSpecG = fileSpecG + node["AudioFileSpec"].InnerText + ",";
                        fileSpecG = fileSpecG + node["Reference"].InnerText;
                        dtFileInfo.Rows.Add(new object[] { node["WriteTime"].InnerText.ToString(), node["UserDomain"].InnerText.ToString(), node["TaskName"].InnerText.ToString(), node["PAD1"].InnerText.ToString(), node["PAD2"].InnerText.ToString(), node["Group"].InnerText.ToString(), node["Reference"].InnerText.ToString(), node["Expiration"].InnerText.ToString(), "/Upload/" + node["AudioFileSpec"].InnerText.ToString(), node["Reference"].InnerText.ToString() });
                    }
                }
                ds.Tables.Add(dtFileInfo);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message.ToString());
            }
            return Newtonsoft.Json.JsonConvert.SerializeObject(ds);
        }
    }
}
