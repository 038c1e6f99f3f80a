/*
 * Page method BindXMlDataToList loads /Upload/ plus refId plus .xml, reads every child of
 * sidecar/events into a row of the columns set by AddDataTableColumns, and returns the DataSet as
 * JSON. Page_Load does nothing, so the page gets its data only through this call.
 */
using Audio_DemoProject.Business;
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
    public partial class Audio_Event_ListDetail : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        private static void AddDataTableColumns(DataTable dtFileInfo)
        {
            dtFileInfo.Columns.Add("EventId");
            // EventId1 is filled with the same EventId value as the first column.
            dtFileInfo.Columns.Add("EventId1");
            dtFileInfo.Columns.Add("AudioEventType");
            dtFileInfo.Columns.Add("Pad");
            dtFileInfo.Columns.Add("StartTime");
            dtFileInfo.Columns.Add("StartOffset");
            dtFileInfo.Columns.Add("EndOffset");
        }

        [System.Web.Services.WebMethod]
        public static string BindXMlDataToList(string refId)
        {
            BO objAudioLibrary = new BO();
            DataSet ds = new DataSet();
            DataTable dtFileInfo = new DataTable();
            AddDataTableColumns(dtFileInfo);

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                string uploadFolder = HttpContext.Current.Server.MapPath("/Upload/");
                // refId is resolved to a full path that must stay inside the upload folder: abc
                // gives the upload folder's abc.xml and passes, while ..\abc resolves one level up
                // and throws ArgumentException. The separator appended to baseFolder stops a
                // sibling folder such as Upload2 from matching the prefix Upload.
                string fileSpec = Path.GetFullPath(uploadFolder + refId + ".xml");
                string baseFolder = Path.GetFullPath(uploadFolder);
                if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    baseFolder += Path.DirectorySeparatorChar;
                }
                if (!fileSpec.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentException("Invalid reference.", "refId");
                }
                doc.Load(fileSpec);
                // Every child of events is treated as an event; a comment node there, or an event
                // lacking any listed element, gives a null lookup and a NullReferenceException,
                // which the catch rewraps keeping only its message.
                XmlNodeList nodeList = doc.SelectSingleNode("/sidecar").SelectSingleNode("events").ChildNodes;

                foreach (XmlNode node in nodeList)
                {
                    dtFileInfo.Rows.Add(new object[] { node["EventId"].InnerText.ToString(), node["EventId"].InnerText.ToString(), node["AudioEventType"].InnerText.ToString(), node["Pad"].InnerText.ToString(), node["StartTime"].InnerText.ToString(), node["StartOffset"].InnerText.ToString(), node["EndOffset"].InnerText.ToString() });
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
