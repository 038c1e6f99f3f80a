/*
 * Shows, on each page load, the preamble entries of every XML file in /UploadFiles/ in the
 * gvSidecarFiles grid, one row per preamble plus the name of the file it came from. BindData
 * accumulates rows from all files into one DataTable and rebinds the grid after each file, so the
 * last bind shows them all. With no XML files present, the grid is never bound.
 */
using System;
using System.Data;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Xml;

namespace Audio_Demo_Project
{
    public partial class AudioList_Detail : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            BindData();
        }
        public void BindData()
        {
            string filespec = string.Empty;
            try
            {
                DirectoryInfo info = new DirectoryInfo(Server.MapPath("/UploadFiles/"));
                FileInfo[] files = info.GetFiles("*.xml");
                DataTable dtFileInfo = new DataTable();
                dtFileInfo.Columns.Add("writeTime");
                dtFileInfo.Columns.Add("userDomain");
                dtFileInfo.Columns.Add("title");
                dtFileInfo.Columns.Add("artist");
                dtFileInfo.Columns.Add("album");
                dtFileInfo.Columns.Add("group");
                dtFileInfo.Columns.Add("reference");
                dtFileInfo.Columns.Add("expiration");
                dtFileInfo.Columns.Add("filename");
                foreach (FileInfo file in files)
                {
                    filespec = Server.MapPath("/UploadFiles/" + file.Name);

                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(filespec);
                    // The // path matches lowercase sidecar/preamble anywhere in the document; a
                    // preamble missing any of the eight child elements throws
                    // NullReferenceException, and the page fails with that error.
                    foreach (XmlNode node in doc.DocumentElement.SelectNodes("//sidecar/preamble"))
                    {
                        dtFileInfo.Rows.Add(new object[] { node["writeTime"].InnerText.ToString(), node["userDomain"].InnerText.ToString(), node["title"].InnerText.ToString(), node["artist"].InnerText.ToString(), node["album"].InnerText.ToString(), node["group"].InnerText.ToString(), node["reference"].InnerText.ToString(), node["expiration"].InnerText.ToString(), file.Name });
                    }
                    gvSidecarFiles.DataSource = dtFileInfo;
                    gvSidecarFiles.DataBind();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally { filespec = string.Empty; }
        }
    }
}
