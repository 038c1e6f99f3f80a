/*
 * Records timed events that arrive as UDP datagrams and writes them to an XML sidecar file,
 * together with a preamble describing an audio file. Each service call gets a new instance, whose
 * constructor runs a processor-bound licence check and prepares a one-shot timer. StartWriting
 * arms the timer and runs ServerThread synchronously. ServerThread collects a STARTREC header plus
 * one ProgramAssociatedData per valid datagram until the listen window ends or the timer fires,
 * and it chains each event's end offset to the next event's start. WriteXMLFile then serializes
 * the list, and its finally block clears shared state and closes the writer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Net;
using System.Text;
using System.Xml;
using System.Configuration;
using System.Web;
using System.Web.Hosting;
using System.Timers;
using System.Reflection;
using System.Management;
using System.Runtime.InteropServices.ComTypes;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.Data.OleDb;

namespace XMLWcfService
{
    /// <summary>
    /// PerCall gives every operation call a fresh instance, so the WMI query and licence check in
    /// the constructor run on every StartWriting call. Instance fields start clean each time, and
    /// only the static dictionaries carry over between calls.
    /// </summary>
    [System.ServiceModel.ServiceBehavior(InstanceContextMode = System.ServiceModel.InstanceContextMode.PerCall)]
    public class XMLService : IXMLService
    {
        /// <summary>
        /// The writer is created in WriteXMLFile and shared with AppendXMLFile and StopWriting;
        /// those two need it to be open.
        /// </summary>
        private XmlWriterSettings settings;
        XmlWriter writer;
        /// <summary>
        /// These dictionaries are static, so every instance shares them; clearDictionaries empties
        /// them after each write.
        /// </summary>
        static Dictionary<int, int> indexDictionary = new Dictionary<int, int>();
        static Dictionary<int, string> typeDictionary = new Dictionary<int, string>();
        static Dictionary<int, string> pad1Dictionary = new Dictionary<int, string>();
        static Dictionary<int, string> pad2Dictionary = new Dictionary<int, string>();
        static Dictionary<int, string> timeDictionary = new Dictionary<int, string>();
        static Dictionary<int, long> startDictionary = new Dictionary<int, long>();
        static Dictionary<int, long> endDictionary = new Dictionary<int, long>();
        System.Timers.Timer xmlTimer;
        /// <summary>
        /// Index the next received event will take; the STARTREC header keeps index 0.
        /// </summary>
        int eventIndex = 0;
        /// <summary>
        /// The timer callback sets this to 1 to end the receive loop, and ServerThread resets it to
        /// 0 once the loop exits.
        /// </summary>
        int loopBreak = 0;
        /// <summary>
        /// All event offsets are milliseconds measured from ServerThread's Restart call.
        /// </summary>
        Stopwatch stopwatch = new Stopwatch();
        /// <summary>
        /// Set by StartWriting; used as the sidecar file name and written into AudioFileSpec and
        /// Reference.
        /// </summary>
        protected string FileGuid { get; private set; }
        /// <summary>
        /// Events in arrival order, starting with the header record; WriteXMLFile writes them in
        /// this order.
        /// </summary>
        public List<ProgramAssociatedData> ProgramAssociatedData = new List<ProgramAssociatedData>();

        /// <summary>
        /// Gathers a hardware identifier and checks it against the registration database, then logs
        /// the outcome. It also builds the stop timer but leaves it disabled until StartWriting
        /// sets an interval.
        /// </summary>
        public XMLService()
        {
            String codeBase = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            AppendLog("WD: " + codeBase);

            int licensed = 000;
            // Queries WMI through System.Management, which needs a Windows host.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(new SelectQuery("Win32_bios"));
            ManagementObject wmi_HD = new ManagementObject();
            ManagementClass oMclass = new ManagementClass("win32_processor");
            ManagementObjectCollection colMCollection = oMclass.GetInstances();
          
            string ProcessorID = null;
            // Only the first processor instance is read; the loop stops after one.
            foreach (ManagementObject objMO in colMCollection)
            {
                ProcessorID = objMO.Properties["processorID"].Value.ToString();
                break;
            }

            string File = "registration_file";
            string FileChecksum = ConfigurationManager.AppSettings.Get("checkSum");
            string Serial = null;
            Serial = ProcessorID;
            string Key = ConfigurationManager.AppSettings.Get("serial");
            // The configured key is joined directly to the processor ID, and ValidateSerialKey
            // hashes the combined string.
            int response = ValidateSerialKey(File, FileChecksum, Key + Serial);

            // Only 0 counts as licensed; each negative code from ValidateSerialKey maps to 0.
            if (response == 0)
            {
                licensed = 1;
            }
            if (response == -1)
            {
                licensed = 000;
            }
            if (response == -2)
            {
                licensed = 000;
            }
            if (response == -3)
            {
                licensed = 000;
            }
            if (response == -4)
            {
                licensed = 000;
            }

            AppendLog("licensed = " + licensed);

            // AutoReset is true, but OnTimedEvent disables the timer, so it fires at most once per
            // StartWriting.
            xmlTimer = new System.Timers.Timer();
            xmlTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            xmlTimer.AutoReset = true;
            xmlTimer.Enabled = false;

        }

        /// <summary>
        /// Appends one timestamped line to a per-day log under the Logs folder of the application
        /// base directory, creating the folder if needed. Failures go to the console and are not
        /// rethrown, so logging never interrupts the caller.
        /// </summary>
        public void AppendLog(string Log)
        {
            try
            {
                System.IO.Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "\\Logs\\");
                // The file name is the month, day and year, e.g. 03142024.log, so each day gets
                // its own file.
                StreamWriter sw = File.AppendText(AppDomain.CurrentDomain.BaseDirectory + "\\Logs\\" + DateTime.Now.ToString("MMddyyyy") + ".log");
                sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " :: " + Log);

                sw.Close();
                sw.Dispose();
                // Forces two full collection and finalization passes after every log line, which
                // adds cost to each call.
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
            catch (Exception e)
            {
                // The exception is swallowed, so a failed log write never stops recording.
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Produces lowercase hex of the MD5 of the UTF-8 bytes: 16 bytes become 32 characters.
        /// </summary>
        static string GetMd5Hash(MD5 md5Hash, string input)
        {
            // Convert the input string to a byte array and compute the hash.
            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                // The "x2" format gives two lowercase hex digits per byte, zero-padded, e.g. 10
                // becomes "0a".
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }

        // Verify a hash against a string.
        static bool VerifyMd5Hash(MD5 md5Hash, string input, string hash)
        {
            // Hash the input.
            string hashOfInput = GetMd5Hash(md5Hash, input);

            // Create a StringComparer an compare the hashes.
            StringComparer comparer = StringComparer.OrdinalIgnoreCase;

            // OrdinalIgnoreCase lets an uppercase stored hash match the lowercase output of
            // GetMd5Hash.
            if (0 == comparer.Compare(hashOfInput, hash))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        // SHA512 String
        private string SHA512String(string input)
        {
            // ASCII encoding turns any non-ASCII character into '?' before hashing.
            var bytes = Encoding.ASCII.GetBytes(input);
            var hash = new SHA512Managed();
            var hashed = hash.ComputeHash(bytes);
            // SHA-512 yields 64 bytes, which become 128 hex characters, so the initial capacity
            // fits exactly.
            var hashedInputStringBuilder = new System.Text.StringBuilder(128);
            foreach (var b in hashed)
                hashedInputStringBuilder.Append(b.ToString("x2"));
            return hashedInputStringBuilder.ToString(); ;
        }

        // SHA256 File
        private string SHA256File(string input)
        {
            // Returns the lowercase hex SHA-256 of the file's contents (64 characters), or an
            // empty string when the file is absent.
            FileStream fs = null;
            SHA256Managed hash = new SHA256Managed();
            string hashString = "";

            // A missing file yields "", which ValidateSerialKey compares against the configured
            // checksum.
            if (File.Exists(input))
            {
                fs = new FileStream(input, FileMode.Open, FileAccess.Read);

                foreach (byte b in hash.ComputeHash(fs)) hashString += b.ToString("x2");
            }

            return hashString;

        }

        /// <summary>
        /// Returns 0 when the database holds a row whose SerialHash equals the SHA-512 hex of
        /// Serial. Otherwise it returns -1 if the file is absent, -2 if the file's SHA-256 differs
        /// from FileChecksum, -3 if no row matches, and -4 if opening or querying throws, after
        /// logging the message.
        /// </summary>
        public int ValidateSerialKey(string File, string FileChecksum, string Serial)
        {
            // The Jet provider opens the file under the application's physical path. The existence
            // and checksum checks below use the bare name, which resolves against the process's
            // current directory.
            OleDbConnection conn = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + HostingEnvironment.ApplicationPhysicalPath + "/" + File + ";Persist Security Info=False;");

            OleDbDataReader myReader = null;
            
            string serial = "";

            // Check for file exsistence
            if (!System.IO.File.Exists(File))
            {
                // -1: the file is not found.
                return -1;
            }

            // Check for File Valid Checksum
            if (SHA256File(File) != FileChecksum)
            {
                // -2: the file's SHA-256 does not exactly match the configured checksum; the
                // comparison is ordinal and case-sensitive.
                return -2;
            }

            try
            {
                conn.Open();
                // The hash goes in as a positional OLE DB parameter rather than being spliced into
                // the SQL text.
                OleDbCommand cmd = new OleDbCommand("SELECT * FROM Hash WHERE SerialHash = ?", conn);
                cmd.Parameters.AddWithValue("?", SHA512String(Serial));

                myReader = cmd.ExecuteReader();

                while (myReader.Read()) serial = myReader.ToString();

                // serial stays empty only when the reader returns no rows.
                if (string.IsNullOrEmpty(serial))
                {
                    return -3;
                }

                return 0;
            }
            catch (Exception e)
            {
                AppendLog(e.Message);
                // -4 covers provider, connection and query failures.
                return -4;
            }
        }

        /// <summary>
        /// System.Timers.Timer raises this on a thread-pool thread while ServerThread is blocked in
        /// its loop. Setting loopBreak is seen only at the next loop check, so a pending receive
        /// first runs to its own timeout.
        /// </summary>
        public void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            try
            {
                AppendLog("OnTimedEvent Fired");
                // Makes the while condition in ServerThread false on its next check.
                loopBreak = 1;
                xmlTimer.Enabled = false;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Closing flushes buffered XML to disk and releases the file.
        /// </summary>
        public void StopWriting()
        {
            writer.Close();
            AppendLog("closing writer");
        }

        /// <summary>
        /// Sets the timer to fire shortly before the limit, stores the file name, then runs
        /// ServerThread on the calling thread. The call returns only after listening and the XML
        /// write have finished.
        /// </summary>
        public async Task<string> StartWriting(int samplerate, string format, int channels, string filespec, string ID, int limit, string portno, string taskname, int taskid, string fileGuid)
        {
            // For example, limit 60 s and XMLclosetime 5000 give 60000 − 5000 = 55000 ms.
            int xmlTimerLimit = (limit * 1000) - Convert.ToInt32(ConfigurationManager.AppSettings["XMLclosetime"]);
            Console.WriteLine(xmlTimerLimit);

            // Timer.Interval throws ArgumentException when the value is zero or negative, i.e.
            // when XMLclosetime is at least limit × 1000.
            xmlTimer.Interval = xmlTimerLimit;
            xmlTimer.Enabled = true;
            xmlTimer.Start();
            FileGuid = fileGuid;

            AppendLog("StartWriting started");

            ServerThread(Convert.ToInt32(portno), filespec,format, samplerate, channels, ID, limit, portno, taskname, taskid);                    

            // Create a task object
            return await Task.Factory.StartNew(() => {
                // This text is returned only after ServerThread and WriteXMLFile have finished.
                return "Writing Xml file";
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes one Event element with the same child layout as the loop in WriteXMLFile, but
        /// StartTime is the time of this call. The writer must already be open and positioned
        /// inside Events.
        /// </summary>
        private void AppendXMLFile(string filespec,int EventId, string AudioEventType, string Pad1, string Pad2, long StartOffset, long EndOffset)
        {
            writer.WriteStartElement("Event");
            writer.WriteStartElement("EventId");
            writer.WriteString(EventId.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("AudioEventType");
            writer.WriteString(AudioEventType);
            writer.WriteEndElement();

            writer.WriteStartElement("Pad1");
            writer.WriteString(Pad1);
            writer.WriteEndElement();

            writer.WriteStartElement("Pad2");
            writer.WriteString(Pad2);
            writer.WriteEndElement();

            writer.WriteStartElement("StartTime");
            writer.WriteString(DateTime.Now.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("StartOffset");
            writer.WriteString(StartOffset.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("EndOffset");
            writer.WriteString(EndOffset.ToString());
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Listens on the given UDP port for at most limit seconds minus XMLclosetime, turning each
        /// datagram into an event, then writes the sidecar. The folder argument is the output
        /// directory for the XML file.
        /// </summary>
        public void ServerThread(int port, String folder,String format, int samplerate, int channels, String ID, int limit, string portno, string taskname, int taskid)
        {
            AppendLog("UDP Thread started");
            AppendLog("XML close time = " + Convert.ToInt32(ConfigurationManager.AppSettings["XMLclosetime"]));
            // Restart zeroes the clock, so the header's offset 0 and every later offset share this
            // origin.
            stopwatch.Restart();

            AppendLog(string.Format("limit:{0}",limit));
            int limitMS = limit * 1000;
            // For example, limit 30 and XMLclosetime 2000 give 30000 − 2000 = 28000 ms of
            // listening.
            long listenLimitMS = limitMS - Convert.ToInt32(ConfigurationManager.AppSettings["XMLclosetime"]);
            AppendLog(string.Format("limitMS:{0}",limitMS));

            // Create a START RECORD entry before listening for events
            ProgramAssociatedData headerRecord = new ProgramAssociatedData()
            {
                EventType = "STARTREC",
                Pad1 = "Recording Started",
                Pad2 = DateTime.Now.ToLongDateString(),
                StartOffset = 0
            };
            // The header keeps Index 0, and its Time stays the default DateTime because it is
            // never set.
            AppendLog(string.Format("Adding new headerRecord:{0}",headerRecord.ToString()));
            ProgramAssociatedData.Add(headerRecord);


            AppendLog(string.Format("loopBreak:{0}",loopBreak));

            // Moves the index from the header's 0 to 1 for the first datagram.
            eventIndex++;

            // The UdpClient binds the port; a port already in use throws SocketException before
            // any event is read.
            using (UdpClient udpClient = new UdpClient(port))
            {
                AppendLog(string.Format("port:{0}",port));

                // Exits when the window ends, when the timer sets loopBreak, or when the wait
                // below times out.
                while (stopwatch.ElapsedMilliseconds < listenLimitMS && loopBreak == 0)
                {
                    AppendLog("Listening for Events over UDP");
                    AppendLog(string.Format("loopBreak:{0}",loopBreak));

                    // This endpoint is only logged; ReceiveAsync does not use it.
                    IPEndPoint RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, port);
                    AppendLog(string.Format("RemoteIpEndPoint:{0}",RemoteIpEndPoint.Address));

                    // Wait for a datagram only as long as the limit allows, so the loop ends at the
                    // limit even when none comes.
                    Task<UdpReceiveResult> receive = udpClient.ReceiveAsync();
                    if (!receive.Wait((int)Math.Max(0, listenLimitMS - stopwatch.ElapsedMilliseconds))) break;
                    // The wait returned true, so the task has completed and Result does not block.
                    byte[] receiveBytes = receive.Result.Buffer;
                    AppendLog("Receiving Data");

                    AppendLog(string.Format("ElapsedTime(MS):{0}|Time Limit(MS):{1}",stopwatch.ElapsedMilliseconds,listenLimitMS));

                    // Payloads are decoded as ASCII.
                    string returningData = Encoding.ASCII.GetString(receiveBytes);

                    // "AD|Title|Artist|x" splits into four fields; only the first three are kept
                    // as EventType, Pad1 and Pad2.
                    string[] words = returningData.Split(new char[] { '|' });
                    AppendLog("Incoming String Received: "+ returningData);

                    // Datagrams with fewer than three '|' fields are skipped and take no index.
                    if (words.Length < 3) continue;

                    // The event's start is the time since Restart, taken when the datagram is
                    // processed.
                    long eventOffset = stopwatch.ElapsedMilliseconds;

                    ProgramAssociatedData programAssociatedData = new ProgramAssociatedData()
                    {
                        Index = eventIndex,
                        EventType = words.GetValue(0).ToString(),
                        Pad1 = words.GetValue(1).ToString(),
                        Pad2 = words.GetValue(2).ToString(),
                        Time = DateTime.Now,
                        StartOffset = eventOffset
                    };
                    AppendLog(string.Format("programAssociatedData:{0}", programAssociatedData.ToString()));

                    ProgramAssociatedData.Add(programAssociatedData);

                    // Indices stay contiguous, so index − 1 is the previous event, or the header
                    // for the first event.
                    var prevEntry = (from p in this.ProgramAssociatedData
                                  where p.Index == programAssociatedData.Index - 1
                                  select p)
                                  .FirstOrDefault();
                    // Closes the previous entry at this event's start. For example, events at 1200
                    // and 3400 ms give the header EndOffset 1200 and event 1 EndOffset 3400.
                    prevEntry.EndOffset = eventOffset;

                    eventIndex++;
                    AppendLog(string.Format("pad Count:{0}",ProgramAssociatedData.Count));
                }

                // Reset so that a later ServerThread run on this instance is not stopped at once.
                loopBreak = 0;
                udpClient.Close();
            }
            // Writing starts only after the socket is closed, using the list gathered above.
            WriteXMLFile(folder,format, samplerate, channels, ID, limit, portno, taskname, taskid);
        }

        /// <summary>
        /// Writes the sidecar: a Preamble with file metadata, then an Events element with one Event
        /// per list entry. The last entry's EndOffset is set to the current elapsed time first.
        /// Exceptions are logged rather than rethrown, and the finally block always clears the
        /// dictionaries and calls StopWriting.
        /// </summary>
        public void WriteXMLFile(String folder,String format,int samplerate,int channels,String ID,int limit,string portno,string taskname,int taskid)
        {
            try
            {
                // A FileGuid that contains invalid file-name characters throws here, and the catch
                // below logs it.
                string xmlPath = SidecarPath(folder, FileGuid);
                AppendLog("Writing XML File to: " + xmlPath);

                // close the last event at the time of writing
                this.ProgramAssociatedData.Last().EndOffset = stopwatch.ElapsedMilliseconds;

                settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.NewLineOnAttributes = true;

                // NewLineOnAttributes affects only attributes, and this output contains only
                // elements and text.
                writer = XmlWriter.Create(xmlPath, settings);

                // Passing true writes standalone="yes" in the XML declaration.
                writer.WriteStartDocument(true);

                writer.WriteStartElement("sidecar");

                writer.WriteStartElement("Preamble");

                writer.WriteStartElement("WriteTime");
                writer.WriteString(DateTime.Now.ToString());
                writer.WriteEndElement();


                writer.WriteStartElement("UserDomain");
                // The UserDomain element holds the machine name.
                writer.WriteString(Environment.MachineName);
                writer.WriteEndElement();

                writer.WriteStartElement("PAD1");
                writer.WriteString("");
                writer.WriteEndElement();

                writer.WriteStartElement("PAD2");
                writer.WriteString("");
                writer.WriteEndElement();

                writer.WriteStartElement("Group");
                writer.WriteString("Unclassified");
                writer.WriteEndElement();

                writer.WriteStartElement("TaskName");
                writer.WriteString(taskname);
                writer.WriteEndElement();

                writer.WriteStartElement("AudioFileSpec");
                // For example, name "abc" and format "wav" give "abc.wav".
                writer.WriteString(FileGuid.ToString() + "." + format.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("SampleRate");
                writer.WriteString(samplerate.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("Channels");
                writer.WriteString(channels.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("Reference");
                writer.WriteString(FileGuid.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("Expiration");
                // For example, expirationAddValue 30 gives a time 30 days after the write, in the
                // current culture's format.
                writer.WriteString(DateTime.Now.AddDays(Convert.ToDouble(ConfigurationManager.AppSettings["expirationAddValue"])).ToString());
                writer.WriteEndElement();

                writer.WriteEndElement();

                AppendLog("Finished with header and preamble");

                // Written in list order: the header first, then events by arrival.
                writer.WriteStartElement("Events");

                foreach (ProgramAssociatedData data in ProgramAssociatedData)
                {
                    AppendLog(data.ToString());

                    writer.WriteStartElement("Event");
                    writer.WriteStartElement("EventId");
                    writer.WriteString(data.Index.ToString());
                    writer.WriteEndElement();

                    writer.WriteStartElement("AudioEventType");
                    writer.WriteString(data.EventType);
                    writer.WriteEndElement();

                    writer.WriteStartElement("Pad1");
                    writer.WriteString(data.Pad1);
                    writer.WriteEndElement();

                    writer.WriteStartElement("Pad2");
                    writer.WriteString(data.Pad2);
                    writer.WriteEndElement();

                    writer.WriteStartElement("StartTime");
                    // Only the short time is kept, so the header's unset Time appears as midnight
                    // in the culture's format.
                    writer.WriteString(data.Time.ToShortTimeString());
                    writer.WriteEndElement();

                    writer.WriteStartElement("StartOffset");
                    writer.WriteString(data.StartOffset.ToString());
                    writer.WriteEndElement();

                    writer.WriteStartElement("EndOffset");
                    writer.WriteString(data.EndOffset.ToString());
                    writer.WriteEndElement();

                    writer.WriteEndElement();

                }

                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.WriteEndDocument();
            }

            catch (Exception ex)
            {
                // Logs the full exception, including the stack trace.
                AppendLog(ex.ToString());
            }
            finally
            {
                // Runs on success and on failure: resets eventIndex and the shared dictionaries,
                // then closes the writer.
                clearDictionaries();
                StopWriting();
            }

        }

        /// <summary>
        /// Joins folder and name with a backslash and ".xml": "C:\out" and "abc" give
        /// "C:\out\abc.xml". A null name passes the check and gives "C:\out\.xml".
        /// </summary>
        private static string SidecarPath(string folder, string name)
        {
            if (name != null && name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new ArgumentException("Invalid sidecar file name: " + name);
            }
            return String.Format("{0}\\{1}.xml", folder, name);
        }

        /// <summary>
        /// Resets the event counter on this instance and empties the static dictionaries, which
        /// every instance shares.
        /// </summary>
        public void clearDictionaries()
        {
            eventIndex = 0;
            indexDictionary.Clear();
            typeDictionary.Clear();
            pad1Dictionary.Clear();
            pad2Dictionary.Clear();
            startDictionary.Clear();
            endDictionary.Clear();
            AppendLog("Dictionaries cleared, eventIndex = " + eventIndex);
        }
    }
}
