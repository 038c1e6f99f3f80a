/*
 * Lists the audio events stored in XML sidecar files under /Upload, cuts the selected events out
 * of the matching WAV file and joins them into one WAV, and exports event lists as PDF or CSV,
 * with optional FTP upload of the result. An export form post reaches Page_Load, which writes
 * AudioDetails' result as the whole response. AudioDetails looks up each selected event's offsets
 * in the sidecar and calls ExportEventSpans, which cuts each span into a per-export temp folder
 * and hands the span files to Concatenate. Concatenate prunes old WAV files through
 * DeletefileDownload before writing the joined file. GetPathWithin resolves every path built from
 * request values, and each page method refuses to run without Session["UserId"].
 */
using Audio_DemoProject.Business;
using Audio_DemoProject.ObjectLibrary;
using Newtonsoft.Json;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using iTextSharp.text.pdf;
using iTextSharp.text;
using System.Net;
using System.Security.Cryptography;


namespace Audio_Demo_Project
{
    public partial class Audio_Event_ListDetail_New : System.Web.UI.Page
    {
        /// <summary>
        /// Handles an export only on a first, non-postback request from a signed-in session; a
        /// postback does nothing here, and a request with no UserId in session is sent to the login
        /// page.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {

            if (!Page.IsPostBack)
            {
                if (Session["UserId"] != null)
                {
                    string userId = Session["UserId"].ToString();
                    // The response body is just the string from AudioDetails, which is the new
                    // file name on success or an exception message on failure, and Response.End
                    // stops the page so no HTML follows it.
                    if ((Request.Form["event"] != null) && (Request.Form["event"] == "Export"))
                    {
                        Response.Clear();
                        Response.Write(AudioDetails());
                        Response.End();
                        return;
                    }
                }
                else
                {
                    Response.Redirect("~/Login.aspx");
                }
            }
        }

        /// <summary>
        /// Resolves relativePath under baseDirectory and throws unless the result stays inside it
        /// or equals it, compared case-insensitively. With base C:\site\Upload, "a\b.xml" gives
        /// C:\site\Upload\a\b.xml, while "..\web.config" gives C:\site\web.config and throws. The
        /// trailing separator is trimmed and added back for the prefix test, so C:\site\Upload2\x
        /// does not pass as being inside C:\site\Upload. An absolute relativePath replaces the base
        /// in Path.Combine and is rejected unless it lies inside.
        /// </summary>
        private static string GetPathWithin(string baseDirectory, string relativePath)
        {
            string root = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar);
            string fullPath = Path.GetFullPath(Path.Combine(root + Path.DirectorySeparatorChar, relativePath));
            if (!fullPath.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)
                && !string.Equals(fullPath, root, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("Invalid path.");
            }
            return fullPath;
        }

        /// <summary>
        /// The column order must match the positional values passed to Rows.Add in
        /// BindXMlDataToList, where EventId fills both of the first two columns; all columns are
        /// untyped, so they hold strings.
        /// </summary>
        private static void AddDataTableColumns(DataTable dtFileInfo)
        {
            dtFileInfo.Columns.Add("EventId");
            dtFileInfo.Columns.Add("EventId1");
            dtFileInfo.Columns.Add("AudioEventType");
            dtFileInfo.Columns.Add("Pad1");
            dtFileInfo.Columns.Add("Pad2");
            dtFileInfo.Columns.Add("StartTime");
            dtFileInfo.Columns.Add("StartOffset");
            dtFileInfo.Columns.Add("EndOffset");
        }

        /// <summary>
        /// Loads /Upload/{refId}.xml and adds one row per child of /sidecar/Events. It returns JSON
        /// for a DataSet holding the event table and a second table of distinct event types. Any
        /// failure, such as a missing file or a missing element, is rethrown as a new Exception
        /// carrying only the original message.
        /// </summary>
        [System.Web.Services.WebMethod(EnableSession = true)]
        public static string BindXMlDataToList(string refId)
        {
            if (HttpContext.Current.Session["UserId"] == null)
                throw new Exception("Please sign in.");
            DataSet ds = new DataSet();
            DataTable dtFileInfo = new DataTable();
            AddDataTableColumns(dtFileInfo);
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(GetPathWithin(System.Web.HttpContext.Current.Server.MapPath("/Upload/"), refId + ".xml"));
                // If /sidecar or its Events element is missing, SelectSingleNode yields null and
                // the loop throws. Every child needs all seven named elements, or the indexer
                // returns null and the row add throws.
                foreach (XmlNode node in xmlDoc.SelectSingleNode("/sidecar").SelectSingleNode("Events").ChildNodes)
                {

                    dtFileInfo.Rows.Add(node["EventId"].InnerText.ToString(), node["EventId"].InnerText.ToString(), node["AudioEventType"].InnerText.ToString(),
                        node["Pad1"].InnerText.ToString(), node["Pad2"].InnerText.ToString(), node["StartTime"].InnerText.ToString(),
                        node["StartOffset"].InnerText.ToString(), node["EndOffset"].InnerText.ToString());
                }

                // The distinct flag keeps one row per type in first-seen order, so events typed A,
                // B, A give a two-row table of A and B.
                DataTable dtcolumn = dtFileInfo.DefaultView.ToTable(true, "AudioEventType");

                // The unnamed tables get default names in the order they are added, and the
                // serializer writes each table as an array of row objects keyed by that name.
                ds.Tables.Add(dtFileInfo);
                ds.Tables.Add(dtcolumn);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message.ToString());
            }
            return JsonConvert.SerializeObject(ds);
        }

        /// <summary>
        /// Reads the target folder, a comma-separated list of event ids and the sidecar name from
        /// the posted form. It never throws: a missing SelectedEvents field or a non-integer id
        /// ends in the catch, and the message becomes the result.
        /// </summary>
        public string AudioDetails()
        {
            string result = string.Empty;
            try
            {
                string folder = Request.Form["Folder"];
                List<string> lstSelEvents = Request.Form["SelectedEvents"].Split(',').ToList();
                List<int> selectedEventArray = lstSelEvents.Select(int.Parse).ToList();
                // Spans are joined in ascending numeric id order, not in the order they were
                // selected; for example "12,3,7" is processed as 3, 7, 12.
                selectedEventArray.Sort();
              
                string reference = Request.Form["AudioEvent"];
                List<AudioEvents> audioEvents = new List<AudioEvents>();
                XDocument xDoc = XDocument.Load(GetPathWithin(System.Web.HttpContext.Current.Server.MapPath("/Upload/"), reference + ".xml"));
                // This value names the source WAV, which ExportEventSpans later resolves under
                // /Upload.
                string Audiofile = xDoc.Root.Element("Preamble").Element("AudioFileSpec").Value;
                for (int i = 0; i < selectedEventArray.Count; i++)
                {
                    // The match is a string comparison against the integer's text, so an XML id
                    // such as "007" does not match 7.
                    IEnumerable<XElement> eventElements = xDoc.Descendants("Event").Where(xml => (string)xml.Element("EventId") == selectedEventArray[i].ToString());
                    AudioEvents audioEvent = new AudioEvents();
                    // Elements() flattens the children of every matched Event in document order,
                    // so when several events share an id, later values overwrite earlier ones.
                    foreach (XElement xElement in eventElements.Elements())
                    {
                        if (xElement.Name.ToString() == "EventId")
                        {
                            audioEvent.EventId = xElement.Value;
                        }
                        else if (xElement.Name.ToString() == "StartOffset")
                        {
                            audioEvent.Startoffset = xElement.Value;
                        }
                        else if (xElement.Name.ToString() == "EndOffset")
                        {
                            audioEvent.Endoffset = xElement.Value;
                        }
                    }
                    audioEvents.Add(audioEvent);

                }
                // The folder value decides where the joined file goes; see ExportEventSpans.
                result = ExportEventSpans(Audiofile, audioEvents, folder);
            }
            catch (Exception e)
            {
                result = e.Message.ToString();
            }
            return result;
        }

        /// <summary>
        /// Writes one WAV file per event into a fresh temp folder, joins them in list order with
        /// Concatenate, optionally uploads the result by FTP, and then deletes the temp folder. It
        /// returns the name Concatenate produced, which starts with a backslash. Offsets are read
        /// as milliseconds.
        /// </summary>
        private string ExportEventSpans(string wavFileName, List<AudioEvents> audioEventList, string foldername)
        {

            string outputFolder = string.Empty;

            // An empty folder name writes to /Upload/OutPutDir; any other name is a subfolder of
            // the mapped portal root, and GetPathWithin rejects names that climb out of it.
            if (foldername == "")
            {
                outputFolder = HttpContext.Current.Server.MapPath("/Upload/OutPutDir");
            }
            else
            {
                outputFolder = GetPathWithin(HttpContext.Current.Server.MapPath("/FCC OPIF PORTAL/"), foldername);
            }

            // Each export cuts its spans in its own folder, so exports at the same time do not share them.
            string tempFolder = HttpContext.Current.Server.MapPath("/Upload/TempDir/" + Guid.NewGuid().ToString("N"));
            // Numbers the span files from 1; after the loop it equals the number of events plus
            // one, which bounds the join loop below.
            int i = 1;
            Directory.CreateDirectory(tempFolder);
            if (!Directory.Exists(outputFolder))
            {
                Directory.CreateDirectory(outputFolder);
            }
            for (int eventIndex = 0; eventIndex < audioEventList.Count; eventIndex++)
            {
                string spanFilePath = tempFolder + "\\" + i + ".wav";
                TimeSpan startingOffset = TimeSpan.FromMilliseconds(Convert.ToDouble(audioEventList[eventIndex].Startoffset));
                TimeSpan spanLength = TimeSpan.FromMilliseconds(Convert.ToDouble(audioEventList[eventIndex].Endoffset) - Convert.ToDouble(audioEventList[eventIndex].Startoffset));
                // The source file is reopened for each event, and the reader is disposed before
                // the next span is cut.
                using (var reader = new WaveFileReader(GetPathWithin(HttpContext.Current.Server.MapPath("/Upload/"), wavFileName)))
                {
                    reader.CurrentTime = startingOffset;
                    // calculate the number of bytes for the requested duration
                    int bytesRequired = (int)(reader.WaveFormat.AverageBytesPerSecond * spanLength.TotalSeconds);
                    // round down so it is an integral number of blocks
                    bytesRequired -= bytesRequired % reader.WaveFormat.BlockAlign;
                    // The buffer holds four seconds of audio, and each read is capped at what the
                    // span still needs. For 44.1 kHz 16-bit stereo, AverageBytesPerSecond is
                    // 176400 and BlockAlign is 4, so 2.5 s requires 441000 bytes, which one read
                    // from the 705600-byte buffer covers. If EndOffset is below StartOffset,
                    // bytesRequired is negative, the loop is skipped and an empty span file is
                    // written.
                    byte[] buffer = new byte[reader.WaveFormat.AverageBytesPerSecond * 4];

                    using (WaveFileWriter writer = new WaveFileWriter(spanFilePath, reader.WaveFormat))
                    {
                        int bytesRead = 0;
                        while (bytesRead < bytesRequired)
                        {
                            int bytesToRead = Math.Min(buffer.Length, bytesRequired - bytesRead);
                            int read = reader.Read(buffer, 0, bytesToRead);
                            // A zero read means the source ended first, so the span is cut short
                            // at the end of the file.
                            if (read == 0)
                            {
                                break;
                            }
                            writer.Write(buffer, 0, read);
                            bytesRead += read;
                        }
                        // Counts one file per event, including spans that end up empty.
                        i = i + 1;
                    }
                }
            }
            string[] spanFilePaths = new string[i];
            List<Object> filedata = new List<Object>();
            IEnumerable<string> concatenated = new string[] { };
            // Rebuilds the paths 1.wav up to (i-1).wav in the same order they were written, so
            // Concatenate joins the spans in sorted event order.
            for (int k = 1; k < i; k++)
            {
                spanFilePaths[k - 1] = tempFolder + "\\" + k + ".wav";
                filedata.Add(tempFolder + "\\" + k + ".wav");
                concatenated = concatenated.Concat(new[] { (tempFolder + "\\" + k + ".wav") });
            }
            // The returned name begins with a backslash, so outputFolder plus this name gives the
            // full path, and removing the backslash gives the bare name used for the FTP upload.
            string AudioFilename = Concatenate(outputFolder, concatenated, foldername);

            string allowRename = Request.Form["AllowRename"];
            string FtpAddress = Request.Form["FtpAddress"];
            string FtpUsername = Request.Form["FtpUsername"];
            string FtpPassword = Request.Form["FtpPassword"];
            string StartingDirectory = Request.Form["StartingDirectory"];

            // The upload runs only when an FTP address is given, a username is present and the
            // password is not the literal text "undefined".
            if ((FtpAddress != "") && (FtpUsername != null) && (FtpPassword != "undefined"))
            {
                string sFile = AudioFilename.Replace("\\", "");
                string filepath = outputFolder + AudioFilename;
                // The remote path is the address, then StartingDirectory, then the file name,
                // joined with slashes.
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(FtpAddress + "/" + StartingDirectory + "/" + sFile);
                request.Credentials = new NetworkCredential(FtpUsername, FtpPassword);
                request.KeepAlive = true;
                request.UseBinary = true;
                request.Method = WebRequestMethods.Ftp.UploadFile;
                byte[] buffer;
                using (FileStream stream = File.OpenRead(filepath))
                {
                    buffer = new byte[stream.Length];
                    stream.Read(buffer, 0, buffer.Length);
                }
                using (Stream reqStream = request.GetRequestStream())
                {
                    reqStream.Write(buffer, 0, buffer.Length);
                }
                // Getting the response completes the upload. An FTP error throws here, and
                // AudioDetails returns its message text as the result.
                request.GetResponse().Close();
            }

            // The temp spans are removed only after the join and upload have finished, because
            // both read from them.
            Directory.Delete(tempFolder, true);
            return AudioFilename;
        }

        /// <summary>
        /// Deletes every .wav file directly inside the chosen output folder whose creation time is
        /// more than two days ago; subfolders are not searched. Concatenate calls it just before
        /// creating its new file, so the file being written is never affected.
        /// </summary>
        public static void DeletefileDownload(string filename, string foldername)
        {
            string outputFolder = string.Empty;
            if (foldername == "")
            {
                outputFolder = HttpContext.Current.Server.MapPath("/Upload/OutPutDir");
            }
            else
            {
                outputFolder = GetPathWithin(HttpContext.Current.Server.MapPath("/FCC OPIF PORTAL/"), foldername);
            }

            var dir = new DirectoryInfo(outputFolder);
            foreach (var file in dir.GetFiles("*.wav"))
            {
                // only delete file if it is at least 2 days old.
                if (DateTime.UtcNow - file.CreationTimeUtc > TimeSpan.FromDays(2))
                {
                    file.Delete();
                }
            }
        }

        /// <summary>
        /// Copies the audio data of each source, in sequence order, into one new file created in
        /// outputFolder, using the first source's format. Any later source with a different format
        /// throws. With no sources, no file is created and an empty string is returned. The
        /// returned name has the form \File_yyyyMMdd_HH_mm_ss_{guid}.wav.
        /// </summary>
        public static string Concatenate(string outputFolder, IEnumerable<string> sourceFiles, string foldername)
        {
            byte[] buffer = new byte[1024];
            WaveFileWriter waveFileWriter = null;
            string filename = string.Empty;
            try
            {
                foreach (string source in sourceFiles)
                {
                    using (WaveFileReader waveFileReader = new WaveFileReader(source))
                    {
                        if (waveFileWriter == null)
                        {
                            // The GUID keeps names unique even when two joins start in the same
                            // second.
                            filename = "\\File_" + DateTime.Now.ToString("yyyyMMdd_HH_mm_ss") + "_" + Guid.NewGuid().ToString("N") + ".wav";
                            DeletefileDownload("", foldername);
                            // first time in create new Writer 
                            waveFileWriter = new WaveFileWriter(outputFolder + filename, waveFileReader.WaveFormat);
                        }
                        else
                        {
                            // Spans cut by ExportEventSpans all come from one source file and
                            // writer format, so they pass this check.
                            if (!waveFileReader.WaveFormat.Equals(waveFileWriter.WaveFormat))
                            {
                                throw new InvalidOperationException("Can't concatenate WAV Files that don't share the same format");
                            }
                        }
                        int read;
                        while ((read = waveFileReader.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            waveFileWriter.WriteData(buffer, 0, read);
                        }
                    }
                }
            }
            finally
            {
                // Disposing in finally writes the final WAV header lengths even when a format
                // mismatch stops the copy partway.
                if (waveFileWriter != null)
                {
                    waveFileWriter.Dispose();
                }
            }
            return filename;
        }

        /// <summary>
        /// Turns the posted rows into a six-column table and writes it as a PDF, either into a
        /// subfolder of the portal root or into /WebSideCAR/LocalFTPFiles. It then uploads the PDF
        /// to the first FTP entry, if there is one. An empty row list creates nothing and still
        /// returns "PDF Success," followed by an empty name.
        /// </summary>
        [System.Web.Services.WebMethod(EnableSession = true)]
        public static string ExportFTPPDFGenerate(List<ExportList> ExportPdf, List<FTPServerAddress> FtpServer, string name, string foldername)
        {
            if (HttpContext.Current.Session["UserId"] == null)
                throw new Exception("Please sign in.");
            string filePath = string.Empty;
            string fileName = "";

            if (ExportPdf.Count > 0)
            {
                DataTable exportTable = new DataTable();
                //Add Columns in datatable  
                exportTable.Columns.Add("EventId", typeof(string));
                exportTable.Columns.Add("EventType", typeof(string));
                exportTable.Columns.Add("Pad", typeof(string));
                exportTable.Columns.Add("StartTime", typeof(string));
                exportTable.Columns.Add("StartOffset", typeof(string));
                exportTable.Columns.Add("EndOffset", typeof(string));
                //Add Rows in datatable  

                for (int i = 0; i < ExportPdf.Count; i++)
                {
                    DataRow row = exportTable.NewRow();
                    row["EventId"] = ExportPdf[i].EventId;
                    row["EventType"] = ExportPdf[i].EventType;
                    row["Pad"] = ExportPdf[i].Pad;
                    row["StartTime"] = ExportPdf[i].StartTime;
                    row["StartOffset"] = ExportPdf[i].StartOffset;
                    row["EndOffset"] = ExportPdf[i].EndOffset;
                    exportTable.Rows.Add(row);
                }

                Document doc = new Document();
                if (name != "")
                {
                    // The name carries only the time of day to the second, and FileMode.Create
                    // below replaces any existing file with the same name.
                    fileName = name + "_" + DateTime.Now.ToString("HH.mm.ss") + ".pdf";                   
                    filePath = HttpContext.Current.Server.MapPath("/WebSideCAR/LocalFTPFiles/" + fileName);
                }
                else
                {
                    fileName = "ExportPDF_" + DateTime.Now.ToString("HH.mm.ss") + ".pdf";
                    filePath = HttpContext.Current.Server.MapPath("/WebSideCAR/LocalFTPFiles/" + fileName);
                }

                // This assignment decides the final path. A non-empty folder name is resolved as a
                // subfolder of the portal root, and GetPathWithin throws if the combined path
                // leaves that root.
                if (foldername != "")
                {
                    filePath = GetPathWithin(HttpContext.Current.Server.MapPath("/FCC OPIF PORTAL/"), foldername + "/" + fileName);
                }
                else
                {
                    filePath = GetPathWithin(HttpContext.Current.Server.MapPath("/WebSideCAR/LocalFTPFiles/"), fileName);
                }

                // The writer must be attached before Open; doc.Close below finishes the PDF file.
                PdfWriter.GetInstance(doc, new FileStream(filePath, FileMode.Create));
                doc.Open();
                iTextSharp.text.Font font = iTextSharp.text.FontFactory.GetFont(FontFactory.HELVETICA, 10);
                PdfPTable table = new PdfPTable(exportTable.Columns.Count);
                // SetWidths needs exactly one width per column, so these six entries must change
                // together with the columns above; equal values give equal widths.
                float[] widths = new float[] { 4f, 4f, 4f, 4f, 4f, 4f };
                table.SetWidths(widths);
                table.WidthPercentage = 100;
                PdfPCell cell = new PdfPCell(new Phrase("Products"));
                cell.Colspan = exportTable.Columns.Count;
                // The first six cells form a header row of column names. The table wraps after
                // each run of six cells, so every data row fills exactly one table row.
                foreach (DataColumn c in exportTable.Columns)
                {
                    table.AddCell(new Phrase(c.ColumnName, font));
                }

                foreach (DataRow r in exportTable.Rows)
                {
                    if (exportTable.Rows.Count > 0)
                    {
                        table.AddCell(new Phrase(r[0].ToString(), font));
                        table.AddCell(new Phrase(r[1].ToString(), font));
                        table.AddCell(new Phrase(r[2].ToString(), font));
                        table.AddCell(new Phrase(r[3].ToString(), font));
                        table.AddCell(new Phrase(r[4].ToString(), font));
                        table.AddCell(new Phrase(r[5].ToString(), font));
                    }
                }
                doc.Add(table);
                doc.Close();
                // Only the first FTP entry is used; any further entries are ignored.
                if (FtpServer.Count > 0)
                {
                    string ftpPath = FtpServer[0].Address;
                    string ftpUserName = FtpServer[0].Username;
                    string ftpPassword = FtpServer[0].Password;
                    string startingDirectory = FtpServer[0].StartingDirectory;
                    string FtpFilename = System.IO.Path.GetFileName(filePath);

                    FtpWebRequest ftpreq = (FtpWebRequest)WebRequest.Create(ftpPath + "/" + startingDirectory + "/" + FtpFilename);
                    ftpreq.Credentials = new NetworkCredential(ftpUserName, ftpPassword);
                    ftpreq.KeepAlive = true;
                    ftpreq.UseBinary = true;

                    ftpreq.Method = WebRequestMethods.Ftp.UploadFile;

                    byte[] buffer;
                    using (FileStream stream = File.OpenRead(filePath))
                    {
                        buffer = new byte[stream.Length];
                        stream.Read(buffer, 0, buffer.Length);
                    }
                    using (Stream reqStream = ftpreq.GetRequestStream())
                    {
                        reqStream.Write(buffer, 0, buffer.Length);
                    }
                    ftpreq.GetResponse().Close();
                }
            }

            return "PDF Success," + fileName;
        }

        /// <summary>
        /// Follows the same table, naming and upload steps as ExportFTPPDFGenerate, but writes
        /// comma-separated text instead of a PDF and returns "CSV Success," followed by the file
        /// name.
        /// </summary>
        [System.Web.Services.WebMethod(EnableSession = true)]
        public static string ExportCSVGenerate(List<ExportList> ExportPdf, List<FTPServerAddress> FtpServer, string name, string foldername)
        {
            if (HttpContext.Current.Session["UserId"] == null)
                throw new Exception("Please sign in.");
            string filePath = string.Empty;
            string fileName = "";
            if (ExportPdf.Count > 0)
            {


                DataTable exportTable = new DataTable();
                //Add Columns in datatable  
                exportTable.Columns.Add("EventId", typeof(string));
                exportTable.Columns.Add("EventType", typeof(string));
                exportTable.Columns.Add("Pad", typeof(string));
                exportTable.Columns.Add("StartTime", typeof(string));
                exportTable.Columns.Add("StartOffset", typeof(string));
                exportTable.Columns.Add("EndOffset", typeof(string));
                //Add Rows in datatable  

                for (int i = 0; i < ExportPdf.Count; i++)
                {
                    DataRow row = exportTable.NewRow();
                    row["EventId"] = ExportPdf[i].EventId;
                    row["EventType"] = ExportPdf[i].EventType;
                    row["Pad"] = ExportPdf[i].Pad;
                    row["StartTime"] = ExportPdf[i].StartTime;
                    row["StartOffset"] = ExportPdf[i].StartOffset;
                    row["EndOffset"] = ExportPdf[i].EndOffset;
                    exportTable.Rows.Add(row);
                }


                if (name != "")
                {
                    fileName = name + "_" + DateTime.Now.ToString("HH.mm.ss") + ".csv";
                    filePath = HttpContext.Current.Server.MapPath("/WebSideCAR/LocalFTPFiles/" + fileName);
                }
                else
                {
                    fileName = "ExportCSV_" + DateTime.Now.ToString("HH.mm.ss") + ".csv";
                    filePath = HttpContext.Current.Server.MapPath("/WebSideCAR/LocalFTPFiles/" + fileName);
                }

                if (foldername != "")
                {
                    filePath = GetPathWithin(HttpContext.Current.Server.MapPath("/FCC OPIF PORTAL/"), foldername + "/" + fileName);
                }
                else
                {
                    filePath = GetPathWithin(HttpContext.Current.Server.MapPath("/WebSideCAR/LocalFTPFiles/"), fileName);
                }

                string content = string.Empty;
                    // Every header and data line ends with a trailing comma and a CRLF. Fields are
                    // not quoted, so commas inside values are replaced with semicolons to keep the
                    // columns aligned; for example "Music, Live" is written as "Music; Live,".
                    for (int k = 0; k < exportTable.Columns.Count; k++)
                    {
                        content = content + exportTable.Columns[k].ColumnName + ",";
                    }
                    content += "\r\n";
                    foreach (DataRow row in exportTable.Rows)
                    {
                        for (int i = 0; i < exportTable.Columns.Count; i++)
                        {
                            content = content + row[i].ToString().Replace(",", ";") + ",";
                        }
                        content += "\r\n";
                    }
                    // WriteAllText replaces any existing file at this path.
                    System.IO.File.WriteAllText(filePath, content);

                if (FtpServer.Count > 0)
                {
                    string ftpPath = FtpServer[0].Address;
                    string ftpUserName = FtpServer[0].Username;
                    string ftpPassword = FtpServer[0].Password;
                    string startingDirectory = FtpServer[0].StartingDirectory;
                    string FtpFilename = System.IO.Path.GetFileName(filePath);

                    FtpWebRequest ftpreq = (FtpWebRequest)WebRequest.Create(ftpPath + "/" + startingDirectory + "/" + FtpFilename);
                    ftpreq.Credentials = new NetworkCredential(ftpUserName, ftpPassword);
                    ftpreq.KeepAlive = true;
                    ftpreq.UseBinary = true;

                    ftpreq.Method = WebRequestMethods.Ftp.UploadFile;

                    byte[] buffer;
                    using (FileStream stream = File.OpenRead(filePath))
                    {
                        buffer = new byte[stream.Length];
                        stream.Read(buffer, 0, buffer.Length);
                    }
                    using (Stream reqStream = ftpreq.GetRequestStream())
                    {
                        reqStream.Write(buffer, 0, buffer.Length);
                    }
                    ftpreq.GetResponse().Close();
                }
            }

            return "CSV Success," + fileName;
        }

        /// <summary>
        /// Passes the name to the business layer and returns its DataSet as JSON; a failure is
        /// rethrown carrying only its message.
        /// </summary>
        [System.Web.Services.WebMethod(EnableSession = true)]
        public static string GetAllowReName(string Friendlyname)
        {
            if (HttpContext.Current.Session["UserId"] == null)
                throw new Exception("Please sign in.");
            BO bo = new BO();
            DataSet dsData = new DataSet();
            try
            {
                dsData = bo.GetAllowReName(Friendlyname);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message.ToString());
            }
            return JsonConvert.SerializeObject(dsData);
        }

        /// <summary>
        /// Returns the business layer's friendly-name DataSet as JSON, rethrowing any failure with
        /// only its message.
        /// </summary>
        [System.Web.Services.WebMethod(EnableSession = true)]
        public static string GetFriendlyName()
        {
            if (HttpContext.Current.Session["UserId"] == null)
                throw new Exception("Please sign in.");
            BO bo = new BO();
            DataSet dsData = new DataSet();
            try
            {
                dsData = bo.GetFriendlyName();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message.ToString());
            }
            return JsonConvert.SerializeObject(dsData);
        }
    }

}
