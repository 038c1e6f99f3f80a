/*
 * Serves a recordings page in two ways. On every load, BindTableData builds an HTML table from the
 * first table returned by objAudioLibrary.GetAudioData(). For each row it writes the audio bytes
 * to an .mp3 under /UploadFiles/ and points an audio player at that file. The page methods called
 * from script work separately: BindXMlDataToList turns the Preamble entries of the XML files in
 * /Upload/ into JSON, LoadXml_AudioData writes the dataset for one audio id to a new XML file
 * under /UploadFiles/, and LoadXml_AudioEventsData redirects to the event detail page.
 */
using Audio_DemoProject.Business;
using Audio_DemoProject.ObjectLibrary;
using Newtonsoft.Json;
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

namespace Audio_Demo_Project
{
    public partial class AudioList : System.Web.UI.Page
    {
        /// <summary>
        /// Runs on postbacks as well as first loads, so the table and every .mp3 file are rebuilt
        /// on each request.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            BindTableData();
        }

        /// <summary>
        /// Column order matters because BindXMlDataToList adds rows as positional object arrays:
        /// the GroupName element fills Group, and the tenth value, the Reference again, lands in
        /// btnReference.
        /// </summary>
        private static void AddDataTableColumns(DataTable dtFileInfo)
        {
            dtFileInfo.Columns.Add("WriteTime");
            dtFileInfo.Columns.Add("UserDomain");
            dtFileInfo.Columns.Add("Title");
            dtFileInfo.Columns.Add("Artist");
            dtFileInfo.Columns.Add("Album");
            dtFileInfo.Columns.Add("Group");
            dtFileInfo.Columns.Add("Reference");
            dtFileInfo.Columns.Add("Expiration");
            dtFileInfo.Columns.Add("AudioFileSpec");
            dtFileInfo.Columns.Add("btnReference");
        }

        /// <summary>
        /// Returns the DataSet as JSON shaped like
        /// {"Table1":[{"WriteTime":...,"btnReference":...}]}, since an unnamed table added to a
        /// DataSet takes the name Table1, and every value is a string.
        /// </summary>
        [System.Web.Services.WebMethod]
        public static string BindXMlDataToList()
        {
            BO objAudioLibrary = new BO();
            DataSet ds = new DataSet();
            DataTable dtFileInfo = new DataTable();
            AddDataTableColumns(dtFileInfo);

            try
            {
                // Only the top level of /Upload/ is scanned; a file whose root is not sidecar, or
                // a Preamble lacking any of the ten child elements, raises a
                // NullReferenceException that aborts the whole call.
                DirectoryInfo info = new DirectoryInfo(HttpContext.Current.Server.MapPath("/Upload/"));
                FileInfo[] files = info.GetFiles("*.xml");
                foreach (FileInfo file in files)
                {
                    XmlDocument doc = new XmlDocument();
                    // A null resolver stops DTDs and external entities referenced by the files
                    // from being fetched while loading.
                    doc.XmlResolver = null;
                    doc.Load(file.FullName);
                    // Element names are case-sensitive: only direct Preamble children of a sidecar
                    // root are read, one table row each.
                    XmlNodeList nodeList = doc.SelectSingleNode("/sidecar").SelectNodes("Preamble");

                    foreach (XmlNode node in nodeList)
                    {    
                        // AudioFileSpec is prefixed with /Upload/ so the client gets a site-rooted
                        // path, e.g. a.mp3 becomes /Upload/a.mp3.
                        dtFileInfo.Rows.Add(new object[] { node["WriteTime"].InnerText.ToString(),
                        node["UserDomain"].InnerText.ToString(),
                        node["Title"].InnerText.ToString(),
                        node["Artist"].InnerText.ToString(),
                        node["Album"].InnerText.ToString(),
                        node["GroupName"].InnerText.ToString(),
                        node["Reference"].InnerText.ToString(),
                        node["Expiration"].InnerText.ToString(),
                        "/Upload/" + node["AudioFileSpec"].InnerText.ToString(),
                        node["Reference"].InnerText.ToString()});
                    }
                }

                ds.Tables.Add(dtFileInfo);
            }
            catch (Exception ex)
            {
                // Only the message is passed on; the original exception type and stack trace do
                // not reach the caller.
                throw new Exception(ex.Message.ToString());
            }
            return Newtonsoft.Json.JsonConvert.SerializeObject(ds);
        }

        /// <summary>
        /// The header skips column 0, which each row instead renders as a hidden audio_id cell, so
        /// visible headers line up with visible cells plus the closing Export column. Column index
        /// 5 is replaced by an audio player whose bytes come from the AudioFile column.
        /// </summary>
        public void BindTableData()
        {
            BO objAudioLibrary = new BO();
            DataTable result = objAudioLibrary.GetAudioData().Tables[0];
            StringBuilder sb = new StringBuilder();
            sb.Append("<table class='table table-hover table-bordered table-striped table-condensed'>");
            sb.Append("<thead><tr>");
            int column = 0;
            foreach (DataColumn dc in result.Columns)
            {
                if (column != 0)
                {
                    sb.Append("<th>");
                    sb.Append(dc.ColumnName);
                    sb.Append("</th>");
                }
                column++;
            }
            sb.Append("<th>Export</th>");
            sb.Append("</tr></thead>");
            int row = 0;
            int col;
            sb.Append("<tbody>");
            foreach (DataRow dr in result.Rows)
            {
                col = 0;
                sb.Append("<tr>");
                foreach (DataColumn dc in result.Columns)
                {
                    if (col == 5)
                    {
                        // The cast is outside the try, so an AudioFile value that is not a byte
                        // array ends the page load with InvalidCastException.
                        byte[] audioBytes = (byte[])result.Rows[row]["AudioFile"];
                        try
                        {
                            // The file name depends only on row and column index, e.g. the third
                            // row writes Myfile2_5.mp3; FileMode.Create overwrites it on each
                            // load. A write failure only goes to the console, and the player still
                            // points at the file.
                            FileStream stream = new FileStream(Server.MapPath("/UploadFiles/" + "Myfile" + row.ToString() + "_" + col.ToString() + ".mp3"), FileMode.Create, FileAccess.Write);
                            stream.Write(audioBytes, 0, audioBytes.Length);
                            stream.Close();
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("Exception caught in process: {0}", e);
                        }
                        sb.Append("<td width=50%> <audio controls preload=none>");
                        string pathurl = System.Web.HttpContext.Current.Request.Url.PathAndQuery;
                        // Replacing the path and query inside the absolute URI with / leaves
                        // scheme, host and port plus a trailing slash, so a request for
                        // /AudioList.aspx?a=1 yields the site root.
                        string rootUrl = System.Web.HttpContext.Current.Request.Url.AbsoluteUri.Replace(pathurl, "/");
                        sb.Append("<source class='audio_src' src=" + rootUrl + "UploadFiles/" + "Myfile" + row.ToString() + "_" + col.ToString() + ".mp3" + " type=audio/mpeg />");
                        sb.Append("</audio></td>");
                    }
                    else
                        if (col == 0)
                    {
                        // The hidden first cell carries the row id for client script; cell values
                        // are HTML-encoded, while header names are written as they are.
                        sb.Append("<td width=50% class='audio_id' style='display:none'>" + HttpUtility.HtmlEncode(dr[dc.ColumnName]) + "</td>");
                    }
                    else
                    {
                        sb.Append("<td>");
                        sb.Append(HttpUtility.HtmlEncode(dr[dc.ColumnName]));
                        sb.Append("</td>");
                    }
                    col++;
                }
                sb.Append("<td>");
                sb.Append("<input type='submit' name='name' class='mybtn' value='Export' runat='server' />");
                sb.Append("</td>");
                row++;
                sb.Append("</tr>");
            }
            sb.Append("</tbody>");
            sb.Append("</table>");

            phStoredRecordings.Controls.Add(new Literal { Text = sb.ToString() });
        }
        /// <summary>
        /// Writes the DataSet for AudioId to /UploadFiles/Audiofile_ followed by 32 hex digits
        /// (Guid format N) and .xml, a new name per call, and returns the server's physical path,
        /// not a URL. AudioList_Detail reads the *.xml files of this same folder.
        /// </summary>
        [System.Web.Services.WebMethod]
        public static string LoadXml_AudioData(string AudioId)
        {
            BO objAudioLibrary = new BO();
            DataSet ds = new DataSet();
            try
            {
                ds = objAudioLibrary.GetAudio_XmlData(AudioId);
                ds.GetXml();
                string fileSpec = HttpContext.Current.Server.MapPath("/UploadFiles/Audiofile_" + Guid.NewGuid().ToString("N") + ".xml");
                using (StreamWriter writer = new StreamWriter(fileSpec))
                {
                    ds.WriteXml(writer);
                }
                return fileSpec;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message.ToString());
            }

        }

        /// <summary>
        /// Passing false keeps Redirect from ending the response with a ThreadAbortException;
        /// AudioId is passed on as the str query value.
        /// </summary>
        [System.Web.Services.WebMethod]
        public static void LoadXml_AudioEventsData(string AudioId)
        {
            System.Web.HttpContext.Current.Response.Redirect("Audio_Event_ListDetail.aspx?str=" + AudioId, false);
        }
    }
}
