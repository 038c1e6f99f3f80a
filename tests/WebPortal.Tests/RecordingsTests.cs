/*
 * Drives the shared portal copy, supplied by the "portal" collection fixture, over HTTP as
 * browsers, mostly signed in. Tests write a recording into the site's Upload folder as a generated
 * WAV and its sidecar XML, or insert database rows through psql. They then call page methods or
 * post the events page's form and check lists, players, exported WAV lengths, CSV and PDF
 * contents, and uploads to a local vsftpd. Every file written goes through Keep, and Dispose
 * deletes those files after each test because the site copy outlives the class. WavDataLength and
 * PdfText read results back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace AudioSuite.Tests
{
    /// <summary>B4-B7: recordings, their events, and exports of chosen events as WAV, PDF and CSV.</summary>
    [Collection("portal")]
    public class RecordingsTests : IDisposable
    {
        /// <summary>
        /// Used both for page-method calls and as the target of form posts.
        /// </summary>
        const string EventsPage = "Audio_Event_ListDetail_New.aspx";
        readonly PortalSite site;
        /// <summary>
        /// Paths handed out by Keep; xUnit makes a new instance for each test, so this list covers
        /// one test.
        /// </summary>
        readonly List<string> written = new List<string>();
        /// <summary>
        /// A fresh reference per instance keeps the files and rows of concurrent or earlier tests
        /// apart in the shared folders.
        /// </summary>
        readonly string guid = Guid.NewGuid().ToString();
        // EventId, type, pad1, pad2, start and end offsets (ms), as the metadata console app writes them.
        static readonly object[][] Events =
        {
            new object[] { 0, "STARTREC", "Recording Started", "", 0, 1000 },
            new object[] { 1, "CHAPTER", "Intro", "Side A", 1000, 2250 },
            new object[] { 2, "SPEAKER", "Alice, host", "Desk 1", 2250, 3125 },
            new object[] { 3, "CHAPTER", "Questions", "Side B", 3125, 4000 },
        };

        /// <summary>
        /// The site comes from the collection fixture, so one hosted copy serves every test in the
        /// "portal" collection.
        /// </summary>
        public RecordingsTests(PortalSite site) { this.site = site; }

        /// <summary>
        /// Deletes only files; folders created along the way stay.
        /// </summary>
        public void Dispose() { foreach (string f in written) if (File.Exists(f)) File.Delete(f); }

        /// <summary>
        /// Resolves a site-relative path and records it for Dispose, so even export outputs named
        /// by the server get cleaned up.
        /// </summary>
        string Keep(string relative) { string f = site.PathOf(relative); written.Add(f); return f; }

        /// <summary>A 5 s, 8 kHz, 16-bit mono WAV (16000 bytes a second) and its sidecar in /Upload/.</summary>
        void WriteRecording()
        {
            // The WAV and the sidecar share the guid as their base name, which is the reference
            // the pages look up.
            WriteWav(Keep("Upload/" + guid + ".wav"));
            // Preamble fields follow the layout the newer pages read; SampleRate and Channels are
            // left empty.
            var xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?><sidecar><Preamble><WriteTime>12/13/2026 10:00:00</WriteTime>"
                + "<UserDomain>vm</UserDomain><PAD1></PAD1><PAD2></PAD2><Group>Unclassified</Group><TaskName>Interview</TaskName>"
                + "<AudioFileSpec>" + guid + ".wav</AudioFileSpec><Format>WAV</Format><SampleRate></SampleRate><Channels></Channels>"
                + "<Reference>" + guid + "</Reference><Expiration>01/12/2027 10:00:00</Expiration></Preamble><Events>");
            // e is passed as the format's params array, so {0}–{5} map to EventId, type, pad1,
            // pad2, start and end offset.
            foreach (object[] e in Events)
                xml.AppendFormat("<Event><EventId>{0}</EventId><AudioEventType>{1}</AudioEventType><Pad1>{2}</Pad1><Pad2>{3}</Pad2>"
                    + "<StartTime>10:00</StartTime><StartOffset>{4}</StartOffset><EndOffset>{5}</EndOffset><Transcribe>TRUE</Transcribe></Event>", e);
            File.WriteAllText(Keep("Upload/" + guid + ".xml"), xml + "</Events></sidecar>");
        }

        /// <summary>
        /// Writes a 44-byte PCM header by hand: RIFF size 36 + 80000, a 16-byte fmt chunk, format
        /// 1, 1 channel, 8000 Hz, 16000 bytes a second, block align 2, 16 bits. Then a data chunk
        /// of 80000 bytes follows, that is 40000 samples or 5 s.
        /// </summary>
        static void WriteWav(string path)
        {
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + 80000); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
                w.Write(Encoding.ASCII.GetBytes("data")); w.Write(80000);
                // A sine of amplitude 8000 stays within the short range and gives non-silent
                // samples.
                for (int i = 0; i < 40000; i++) w.Write((short)(8000 * Math.Sin(i * 0.3)));
            }
        }

        /// <summary>
        /// Returns the size the data chunk declares, not a count of bytes on disk.
        /// </summary>
        static int WavDataLength(string path)
        {
            byte[] b = File.ReadAllBytes(path);
            // Byte 12 is the first chunk after "RIFF", its size and "WAVE". Each step skips an
            // 8-byte chunk header plus its size, so for a 16-byte fmt chunk at goes from 12 to 36.
            int at = 12;
            while (Encoding.ASCII.GetString(b, at, 4) != "data") at += 8 + BitConverter.ToInt32(b, at + 4);
            return BitConverter.ToInt32(b, at + 4);
        }

        [Fact]
        public void AudioListNew_ListsEachSidecarWithItsAudioAndEventsLink()
        {
            WriteRecording();
            var browser = site.SignedIn();
            // Single with the guid filter needs exactly one row for this reference, whatever other
            // sidecars the folder holds.
            var row = browser.Rows("AudioList_New.aspx", "BindXMlDataToList", new { }).Single(r => (string)r["Reference"] == guid);
            Assert.Equal("Interview", (string)row["TaskName"]);
            Assert.Equal(guid, (string)row["btnReference"]);
            Assert.Equal("/Upload/" + guid + ".wav", (string)row["AudioFileSpec"]);
            // The link in AudioFileSpec must serve the whole file: the byte counts match.
            Assert.Equal(File.ReadAllBytes(site.PathOf("Upload/" + guid + ".wav")).Length,
                browser.Get((string)row["AudioFileSpec"]).Content.ReadAsByteArrayAsync().Result.Length);
        }

        [Fact]
        public void OlderPages_ReadTheirOwnLayouts()
        {
            // Older layout: Title, Artist and GroupName in the preamble, lowercase events/event
            // and a single Pad.
            File.WriteAllText(Keep("Upload/" + guid + ".xml"), "<sidecar><Preamble><WriteTime>t</WriteTime><UserDomain>vm</UserDomain>"
                + "<Title>Morning show</Title><Artist>Bob</Artist><Album>A</Album><GroupName>G</GroupName><Reference>" + guid + "</Reference>"
                + "<Expiration>e</Expiration><AudioFileSpec>" + guid + ".wav</AudioFileSpec></Preamble><events><event><EventId>7</EventId>"
                + "<AudioEventType>NEWS</AudioEventType><Pad>Weather</Pad><StartTime>10:00</StartTime><StartOffset>0</StartOffset>"
                + "<EndOffset>900</EndOffset></event></events></sidecar>");
            // An all-lowercase layout in UploadFiles, which AudioList_Detail.aspx is checked
            // against below.
            File.WriteAllText(Keep("UploadFiles/" + guid + ".xml"), "<sidecar><preamble><writeTime>t</writeTime><userDomain>vm</userDomain>"
                + "<title>Evening show</title><artist>Eve</artist><album>B</album><group>G</group><reference>" + guid + "</reference>"
                + "<expiration>e</expiration></preamble></sidecar>");
            // This browser never signs in; these older pages answer without a session.
            var browser = new Browser(site);
            // Single with no filter needs exactly one row from the call.
            var row = browser.Rows("AudioList.aspx", "BindXMlDataToList", new { }).Single();
            Assert.Equal("Morning show", (string)row["Title"]);
            Assert.Equal("G", (string)row["Group"]);
            var ev = browser.Rows("Audio_Event_ListDetail.aspx", "BindXMlDataToList", new { refId = guid }).Single();
            Assert.Equal("NEWS", (string)ev["AudioEventType"]);
            Assert.Equal("900", (string)ev["EndOffset"]);
            // The detail page renders the UploadFiles entry as HTML, so the title is matched
            // inside a table cell.
            string detail = browser.Get("AudioList_Detail.aspx").Content.ReadAsStringAsync().Result;
            Assert.Contains("<td>Evening show</td>", detail);
        }

        [Fact]
        public void AudioList_ShowsStoredRecordingsWithPlayers_AndWritesOneAsXml()
        {
            string title = "wp-" + guid;
            // The guid in the title makes the row unique. The artist holds &, < and > to check
            // HTML encoding, and the audio is three bytes given in hex, read back below. RETURNING
            // prints the new AudioId.
            string id = Psql("INSERT INTO dbo.\"tbl_Audio\" (\"Title\", \"Artist\", \"Reference\", \"AudioFile\") VALUES ('" + title
                + "', 'Q&A <Live>', 'r', decode('494433', 'hex')) RETURNING \"AudioId\";").Trim();
            try
            {
                var browser = new Browser(site);
                string page = browser.Get("AudioList.aspx").Content.ReadAsStringAsync().Result;
                // Lazily matches from the hidden id cell and title cell to the first audio/mpeg
                // source after them; group 1 is that player's URL.
                Match player = Regex.Match(page, "'display:none'>" + id + "</td><td>" + title + "</td>.*?src=(\\S+) type=audio/mpeg");
                Assert.True(player.Success, page);
                Assert.Contains("<td>" + title + "</td><td>Q&amp;A &lt;Live&gt;</td>", page);
                // The player's URL serves exactly the three stored bytes.
                Assert.Equal(new byte[] { 0x49, 0x44, 0x33 }, browser.Get(player.Groups[1].Value).Content.ReadAsByteArrayAsync().Result);
                // The method returns a file path, which the test reads directly because the site
                // runs on the same file system.
                string xml = browser.Call("AudioList.aspx", "LoadXml_AudioData", new { AudioId = id });
                Assert.Contains("<Title>" + title + "</Title>", File.ReadAllText(xml));
            }
            finally { Psql("DELETE FROM dbo.\"tbl_Audio\" WHERE \"AudioId\" = " + id + ";"); }
        }

        /// <summary>Runs SQL on the AudioService database behind the SQL stand-in.</summary>
        static string Psql(string sql)
        {
            // -qtA prints bare values with no headers or alignment, so RETURNING output is just
            // the id. ON_ERROR_STOP makes a failing statement end psql with a non-zero code, which
            // the assert catches.
            var psi = new ProcessStartInfo("psql", "-h 127.0.0.1 -U sqlserver -d AudioService -qtA -v ON_ERROR_STOP=1")
            { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            psi.EnvironmentVariables["PGPASSWORD"] = "sqlserver";
            using (var p = Process.Start(psi))
            {
                // The SQL goes in on stdin; closing it ends the input so psql exits.
                p.StandardInput.Write(sql);
                p.StandardInput.Close();
                // Output is read before WaitForExit so a full pipe cannot block psql.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
                return output;
            }
        }

        [Fact]
        public void EventsPage_ShowsEventsAndDistinctTypes()
        {
            WriteRecording();
            var browser = site.SignedIn();
            var rows = browser.Rows(EventsPage, "BindXMlDataToList", new { refId = guid });
            // Table 0 holds every event in sidecar order.
            Assert.Equal(new[] { "0", "1", "2", "3" }, rows.Select(r => (string)r["EventId"]));
            Assert.Equal("Alice, host", (string)rows[2]["Pad1"]);
            // Table 1 holds distinct types in first-seen order: CHAPTER appears twice but is
            // listed once.
            var types = browser.Rows(EventsPage, "BindXMlDataToList", new { refId = guid }, 1);
            Assert.Equal(new[] { "STARTREC", "CHAPTER", "SPEAKER" }, types.Select(r => (string)r["AudioEventType"]));
        }

        [Theory]
        [InlineData(EventsPage, "../Web")]
        [InlineData("Audio_Event_ListDetail.aspx", "../Web")]
        public void EventsPage_RefusesAReferenceOutsideUpload(string page, string refId)
        {
            // "../Web" tries to step out of Upload; both the newer and the older events page must
            // refuse it with a page-method error.
            var e = Assert.Throws<PageMethodException>(() => site.SignedIn().Call(page, "BindXMlDataToList", new { refId }));
            Assert.Matches("Invalid (path|reference)", e.Message);
        }

        /// <summary>The form the events page posts; the FTP fields only when a server is chosen, as its script sends them.</summary>
        Dictionary<string, string> ExportForm(string events, string folder, FtpServer ftp = null)
        {
            // Without a server, FtpAddress is sent empty and no credentials are sent.
            var form = new Dictionary<string, string> { ["event"] = "Export", ["Folder"] = folder, ["SelectedEvents"] = events,
                ["AudioEvent"] = guid, ["AllowRename"] = "false", ["FtpAddress"] = ftp == null ? "" : ftp.Address, ["StartingDirectory"] = "incoming" };
            if (ftp != null) { form["FtpUsername"] = "anonymous"; form["FtpPassword"] = "x"; }
            return form;
        }

        [Fact]
        public void ExportWav_JoinsTheChosenSpansIntoOneFile()
        {
            WriteRecording();
            // Events are chosen out of order, "3,1", and the answer is the file name with a
            // leading backslash.
            string name = site.SignedIn().PostForm(EventsPage, ExportForm("3,1", ""));
            // The name holds a date, a time and 32 hex digits, so concurrent exports don't
            // collide.
            Assert.Matches(@"^\\File_\d{8}_\d\d_\d\d_\d\d_[0-9a-f]{32}\.wav$", name);
            string file = Keep("Upload/OutPutDir/" + name.TrimStart('\\'));
            // 1250 ms + 875 ms at 16000 bytes a second.
            Assert.Equal(20000 + 14000, WavDataLength(file));
        }

        // Exports at the same time by several users, each with its own spans and file.
        [Fact]
        public void ExportWav_UsersAtOnce_EachGetsTheirSpans()
        {
            WriteRecording();
            var users = Enumerable.Range(0, 4).Select(_ => site.SignedIn()).ToList();
            // Task.Run sends the four posts at once, each from its own session.
            var exports = new[] { "1,2,3", "2", "1,3", "3" }.Select((e, k) => Task.Run(() => users[k].PostForm(EventsPage, ExportForm(e, "")))).ToList();
            // From the event spans at 16000 bytes a second: "1,2,3" is 20000 + 14000 + 14000 =
            // 48000, "1,3" is 34000, and "2" or "3" alone is 14000 each.
            Assert.Equal(new[] { 48000, 14000, 34000, 14000 }, exports.Select(t => WavDataLength(Keep("Upload/OutPutDir/" + t.Result.TrimStart('\\')))));
        }

        [Fact]
        public void ExportWav_ToAChosenFolder_IsUploadedToTheFtpServer()
        {
            WriteRecording();
            using (var ftp = new FtpServer())
            {
                // Event 2 spans 2250–3125 ms, which is 875 ms or 14000 bytes. The folder "exports"
                // is created under "FCC OPIF PORTAL".
                string name = site.SignedIn().PostForm(EventsPage, ExportForm("2", "exports", ftp)).TrimStart('\\');
                string file = Keep("FCC OPIF PORTAL/exports/" + name);
                Assert.Equal(14000, WavDataLength(file));
                // The uploaded copy must match the local export byte for byte.
                Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(ftp.Incoming, name)));
            }
        }

        [Theory]
        [InlineData("../..", "")]
        [InlineData("", "../Web")]
        public void ExportWav_RefusesAFolderOrRecordingOutsideItsBase(string folder, string reference)
        {
            WriteRecording();
            var form = ExportForm("1", folder);
            if (reference != "") form["AudioEvent"] = reference;
            Assert.Equal("Invalid path.", site.SignedIn().PostForm(EventsPage, form));
        }

        /// <summary>
        /// Only events 1 and 2 are sent, with offsets as strings. Event 3, "Questions", is left
        /// out, so the export must not contain it.
        /// </summary>
        object ExportList() => Events.Skip(1).Take(2).Select(e => new
        { EventId = e[0].ToString(), EventType = e[1], Pad = e[2], StartTime = "10:00", StartOffset = e[4].ToString(), EndOffset = e[5].ToString() }).ToList();

        [Theory]
        [InlineData("ExportCSVGenerate", "named", "", false)]
        [InlineData("ExportCSVGenerate", "", "lists", true)]
        [InlineData("ExportFTPPDFGenerate", "named", "", true)]
        [InlineData("ExportFTPPDFGenerate", "", "lists", false)]
        public void ExportList_WritesTheChosenEvents(string method, string name, string folder, bool upload)
        {
            Directory.CreateDirectory(site.PathOf("FCC OPIF PORTAL/lists"));
            using (var ftp = new FtpServer())
            {
                // An empty array means no upload; otherwise the local server with anonymous login.
                object servers = upload ? new[] { new { ftp.Address, Username = "anonymous", Password = "x", StartingDirectory = "incoming" } } : new object[0];
                string answer = site.SignedIn().Call(EventsPage, method, new { ExportPdf = ExportList(), FtpServer = servers, name, foldername = folder });
                string kind = method.Contains("CSV") ? "CSV" : "PDF";
                string fileName = answer.Split(',')[1];
                Assert.Equal(kind + " Success", answer.Split(',')[0]);
                // Without a name, the prefix defaults to "ExportCSV_" or "ExportPDF_".
                Assert.StartsWith(name != "" ? name + "_" : "Export" + kind + "_", fileName);
                // With no folder, the file lands in WebSideCAR/LocalFTPFiles; otherwise it lands
                // under "FCC OPIF PORTAL".
                string file = Keep((folder == "" ? "WebSideCAR/LocalFTPFiles/" : "FCC OPIF PORTAL/lists/") + fileName);
                string text = kind == "CSV" ? File.ReadAllText(file) : PdfText(file);
                // In the CSV, the comma inside the second event's pad is written as a semicolon so
                // it cannot split the field. In the PDF, the text appears as a string literal in
                // parentheses.
                Assert.Contains(kind == "CSV" ? "2,SPEAKER,Alice; host,10:00,2250,3125," : "(Alice, host)", text);
                Assert.Contains(kind == "CSV" ? "1,CHAPTER,Intro,10:00,1000,2250," : "(CHAPTER)", text);
                Assert.DoesNotContain("Questions", text);
                // The file reaches the FTP server exactly when a server was passed.
                Assert.Equal(upload, File.Exists(Path.Combine(ftp.Incoming, fileName)));
            }
        }

        [Fact]
        public void ExportList_RefusesAFolderOutsideItsBase()
        {
            var e = Assert.Throws<PageMethodException>(() => site.SignedIn().Call(EventsPage, "ExportCSVGenerate",
                new { ExportPdf = ExportList(), FtpServer = new object[0], name = "x", foldername = "../.." }));
            // The refusal comes back as the page method's error message.
            Assert.Equal("Invalid path.", e.Message);
        }

        /// <summary>The PDF's content streams, inflated (zlib: 2 header bytes, then deflate data).</summary>
        static string PdfText(string path)
        {
            // Latin-1 maps each byte to one char, so regex positions in raw are byte offsets into
            // pdf.
            var latin = Encoding.GetEncoding("ISO-8859-1");
            byte[] pdf = File.ReadAllBytes(path);
            string raw = latin.GetString(pdf), text = "";
            foreach (Match m in Regex.Matches(raw, @"/Length (\d+)/Filter/FlateDecode>>\s*stream\r?\n"))
            {
                // Starts 2 bytes past the stream line and takes Length − 2 bytes; DeflateStream
                // stops at the final deflate block, so the trailing checksum is never read.
                var data = new MemoryStream(pdf, m.Index + m.Length + 2, int.Parse(m.Groups[1].Value) - 2);
                using (var r = new StreamReader(new DeflateStream(data, CompressionMode.Decompress), latin)) text += r.ReadToEnd();
            }
            return text;
        }
    }

    /// <summary>Debian's vsftpd on 127.0.0.1, anonymous uploads into incoming/.</summary>
    public class FtpServer : IDisposable
    {
        /// <summary>
        /// A fixed port, so two FtpServer instances cannot run at the same time.
        /// </summary>
        const int Port = 2421;
        readonly string dir = TestPaths.NewTempDir();
        readonly Process process;
        public string Address => "ftp://127.0.0.1:" + Port;
        public string Incoming => Path.Combine(dir, "root", "incoming");

        public FtpServer()
        {
            // incoming belongs to the ftp user so anonymous uploads can write there, while the
            // upper folders are set to 755.
            PortalSite.Bash("mkdir -p root/incoming empty && chmod 755 . root && chown ftp root/incoming", dir);
            // background=NO keeps vsftpd in this process, so Dispose's Kill stops the server
            // itself.
            File.WriteAllText(Path.Combine(dir, "vsftpd.conf"), "listen=YES\nlisten_address=127.0.0.1\nlisten_port=" + Port
                + "\nbackground=NO\nanonymous_enable=YES\nlocal_enable=NO\nwrite_enable=YES\nanon_upload_enable=YES\nanon_root=" + dir
                + "/root\nno_anon_password=YES\nsecure_chroot_dir=" + dir + "/empty\nseccomp_sandbox=NO\n");
            process = Process.Start(new ProcessStartInfo("vsftpd", Path.Combine(dir, "vsftpd.conf")) { UseShellExecute = false });
            // Waits up to 50 × 100 ms = 5 s for the port to accept, returning at the first
            // success; if it never does, the constructor still returns and later uploads fail.
            for (int i = 0; i < 50; i++)
            {
                try { new System.Net.Sockets.TcpClient("127.0.0.1", Port).Close(); return; }
                catch (System.Net.Sockets.SocketException) { System.Threading.Thread.Sleep(100); }
            }
        }

        public void Dispose()
        {
            // Kill, then wait, so the port is free before the next test starts a server.
            process.Kill();
            process.WaitForExit();
        }
    }
}
