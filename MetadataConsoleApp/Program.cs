/*
 * Records a timed session of events that arrive as UDP datagrams, then writes them as one XML file
 * when the time limit runs out. Main reads six positional arguments and arms a timer for the limit
 * minus a settings buffer. It then seeds the shared event list with a start record and starts a
 * background worker that listens on the given port. The worker turns each pipe-delimited datagram
 * into an event, adds it under a lock on the list, and sets the previous event's EndOffset to the
 * new event's stopwatch offset. When the timer fires, the listener thread is aborted, the list is
 * serialized to XML and the process exits.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Text;
using System.Timers;
using System.Xml;
using Timer = System.Timers.Timer;


namespace MetadataConsoleApp
{
    class Program
    {
        /// <summary>
        /// Set once from the command line in Main and read later by the timer handler and the
        /// listener thread; limit is in seconds and port is the UDP port the listener binds.
        /// </summary>
        public static int port;
        public static int limit;
        public static string filespec;
        public static string guid;
        public static string taskName;
        public static string format;
        protected string FileGuid { get; private set; }

        /// <summary>
        /// Next Index to hand out; the start record keeps the default Index 0, so the first
        /// datagram event gets 1, and the listener increments it after each add.
        /// </summary>
        public static int eventIndex = 0;
        /// <summary>
        /// Restarted right after the start record is added, so every StartOffset and EndOffset is
        /// milliseconds since that moment.
        /// </summary>
        public static Stopwatch stopwatch = new Stopwatch();
        public static bool debugging = Properties.Settings.Default.VerboseDebugging;
        /// <summary>
        /// Shared by the listener thread and the timer thread; the list object itself is the lock
        /// both sides take when adding to it or writing it out.
        /// </summary>
        public static List<ProgramAssociatedData> ProgramAssociatedData = new List<ProgramAssociatedData>();
        public static AbortableBackgroundWorker listenerWorker;
        /// <summary>
        /// Matches a low surrogate with no high surrogate before it, a high surrogate with no low
        /// surrogate after it, C0 controls except tab, LF and CR, DEL, C1 controls, the BOM and the
        /// U+FFFE/U+FFFF noncharacters.
        /// </summary>
        private static Regex _invalidXMLChars = new Regex(@"(?<![\uD800-\uDBFF])[\uDC00-\uDFFF]|[\uD800-\uDBFF](?![\uDC00-\uDFFF])|[\x00-\x08\x0B\x0C\x0E-\x1F\x7F-\x9F\uFEFF\uFFFE\uFFFF]", RegexOptions.Compiled);

        static void Main(string[] args)
        {

            AppendLog("Metadata Console App called and starting");
            if (debugging)
            {
                Console.WriteLine("parameter count = {0}", args.Length);
                AppendLog("debugging = " + debugging.ToString());
                AppendLog("parameter count = " + args.Length);
            }
            // The arguments are echoed to the console and the log whether or not debugging is on.
            for (int i = 0; i < args.Length; i++)
            {
                Console.WriteLine("Arg[{0}] = [{1}]", i, args[i]);
                AppendLog("ARG[" + i + "] = " + args[i]);
            }

            
            // Six arguments are expected in this order: port, limit, output folder, guid, task
            // name, format; fewer throw IndexOutOfRangeException, and a non-numeric port or limit
            // throws FormatException, both before any timer or listener exists.
            port = Convert.ToInt32(args[0]);
            limit = Convert.ToInt32(args[1]);
            filespec = args[2];
            guid = args[3];
            taskName = args[4];
            format = args[5];
            AppendLog("Args Set");
            Console.Title = "SideCAR Metadata Console Application [" + guid + "]";
            // With limit 60 and the default buffer of 5000 this gives 60000 - 5000 = 55000 ms;
            // limit must exceed the buffer in seconds for the timer interval to be positive.
            var limitMS = Convert.ToInt64((limit * 1000) - Properties.Settings.Default.AdvanceCloseTimeBuffer);
            
            Console.WriteLine(string.Format("limitMS:{0}", limitMS));
            AppendLog("Limit:: " + limitMS.ToString());
            // Elapsed runs on a thread-pool thread, and only its first firing matters because the
            // handler ends the process.
            System.Timers.Timer closeTimer = new System.Timers.Timer();
            closeTimer.Elapsed += OnTimedEvent;
            closeTimer.Interval = limitMS;
            closeTimer.Enabled = true;
            // The start record keeps Index 0 and StartOffset 0; its EndOffset is filled in later
            // by the first datagram or, if none arrives, by WriteXMLFile.
            ProgramAssociatedData headerRecord = new ProgramAssociatedData {EventType = "STARTREC", Pad1 = "Recording Started", Pad2 = DateTime.Now.ToLongDateString(), Time = DateTime.Now, StartOffset = 0, Transcribe = Properties.Settings.Default.TranscribeStartRec};
            Console.WriteLine("Adding new headerRecord:" + headerRecord.ToString());
            AppendLog("Adding new headerRecord:" + headerRecord.ToString());
            ProgramAssociatedData.Add(headerRecord);
            eventIndex++;
            // Restarting after the header is added keeps the header's StartOffset of 0 aligned
            // with the stopwatch origin used by the listener.
            stopwatch.Restart();

            listenerWorker = new AbortableBackgroundWorker();
            listenerWorker.RunWorkerAsync();
            AppendLog("BGW1 called");
            if (listenerWorker.IsBusy)
            {
                AppendLog("BGW1 busy = true");
            }
            // Keeps the main thread alive; the worker and timer run on thread-pool background
            // threads, so pressing Enter ends the process before any XML is written.
            Console.ReadLine();
        }

        /// <summary>
        /// Each call opens the day's log file, appends one timestamped line and closes it again, so
        /// nothing stays open between calls.
        /// </summary>
        public static void AppendLog(string Log)
        {
            // Named Static Function that Appends Log into a file in format (MMDDYYYY).log

            try
            {
                // CreateDirectory does nothing when the folder already exists, so calling it on
                // every log line is harmless.
                Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "\\Logs\\");
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
            }

            // Any failure to open or write the log, such as the file being held by the other
            // thread's logger, is only printed to the console; that line is lost but the caller
            // carries on.
            try
            {
                StreamWriter w = File.AppendText(AppDomain.CurrentDomain.BaseDirectory + "\\Logs\\" + DateTime.Now.ToString("MMddyyyy") + ".log");
                // "HH" gives a 24-hour clock. The file name changes with the local date.
                w.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " :: " + Log);
                w.Close();
                w.Dispose();
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
            }
        }


        public static void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            // The listener is stopped when the limit is reached, before the file is written.
            listenerWorker.Abort();
            listenerWorker.Dispose();
            WriteXMLFile(filespec, guid, taskName, format);
            AppendLog("XML Writer called");
        }

        /// <summary>
        /// Null and empty both come back as an empty string, so the XML writer is never handed null
        /// from here.
        /// </summary>
        public static string RemoveInvalidXMLChars(string text)
        {
            // Removal of illegal characters
            if (string.IsNullOrEmpty(text)) return "";
            return _invalidXMLChars.Replace(text, "");
        }

        /// <summary>
        /// The FileGuid parameter hides the instance property of the same name; the value used here
        /// is the guid argument from Main.
        /// </summary>
        public static void WriteXMLFile(string folder, string FileGuid, string taskName, string format)
        {
            try
            {
                // Because CheckCharacters is on, the writer throws on invalid characters, which is
                // why event text is cleaned first; the preamble values taskName and format are
                // written as given.
                XmlWriterSettings settings = new XmlWriterSettings
                {
                    Indent = true,
                    NewLineOnAttributes = true,
                    CheckCharacters = true
                };

                // The file is written into folder with the guid as its name. An existing file
                // of the same name is overwritten. The event list is locked while it is written, so
                // the listener cannot add to it meanwhile.
                lock (ProgramAssociatedData)
                using (XmlWriter writer = XmlWriter.Create(folder + "\\" + FileGuid + ".xml", settings))
                {

                    AppendLog("Writing XML File to: " + folder + "\\" + FileGuid + ".xml");
                    // The list always holds at least the start record, so Last() has an element;
                    // the newest event has no successor, so its EndOffset becomes the current
                    // offset, for example 55000 when the timer fires on schedule.
                    ProgramAssociatedData.Last().EndOffset = stopwatch.ElapsedMilliseconds;
                    // Passing true writes standalone="yes" in the XML declaration.
                    writer.WriteStartDocument(true);

                    writer.WriteStartElement("sidecar");
                    {
                        writer.WriteStartElement("Preamble");
                        {
                            writer.WriteStartElement("WriteTime");
                            writer.WriteString(DateTime.Now.ToString());
                            writer.WriteEndElement();
                            writer.WriteStartElement("UserDomain");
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
                            writer.WriteString(taskName);
                            writer.WriteEndElement();
                            writer.WriteStartElement("AudioFileSpec");
                            writer.WriteString(FileGuid + "." + format.ToLower());
                            writer.WriteEndElement();

                            writer.WriteStartElement("Format");
                            writer.WriteString(format.ToUpper());
                            writer.WriteEndElement();

                            writer.WriteStartElement("SampleRate");
                            writer.WriteString("");
                            writer.WriteEndElement();

                            writer.WriteStartElement("Channels");
                            writer.WriteString("");
                            writer.WriteEndElement();

                            writer.WriteStartElement("Reference");
                            writer.WriteString(FileGuid);
                            writer.WriteEndElement();

                            writer.WriteStartElement("Expiration");
                            writer.WriteString(DateTime.Now.AddDays(Properties.Settings.Default.ExpirationDays).ToString());
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                        AppendLog("Finished with header and preamble");
                        writer.WriteStartElement("Events");

                        // Events are written in list order, which is the order they were added,
                        // starting with the start record.
                        foreach (var data in ProgramAssociatedData)
                        {
                            // The GUID only ties the debug log lines for one event together and is
                            // not written to the XML.
                            var CurrentGuid = Guid.NewGuid();
                            if (debugging)
                            {
                                AppendLog("ATTEMPT GUID: " + CurrentGuid);
                                AppendLog("Attempting to write: " + data.ToString());
                                AppendLog("Cleaning to: " + RemoveInvalidXMLChars(data.ToString()));
                            }
                            writer.WriteStartElement("Event");
                            {
                                writer.WriteStartElement("EventId");
                                writer.WriteString(data.Index.ToString());
                                writer.WriteEndElement();
                                writer.WriteStartElement("AudioEventType");
                                writer.WriteString(RemoveInvalidXMLChars(data.EventType));
                                writer.WriteEndElement();
                                writer.WriteStartElement("Pad1");
                                writer.WriteString(RemoveInvalidXMLChars(data.Pad1));
                                writer.WriteEndElement();
                                writer.WriteStartElement("Pad2");
                                writer.WriteString(RemoveInvalidXMLChars(data.Pad2));
                                writer.WriteEndElement();
                                writer.WriteStartElement("StartTime");
                                // ToShortTimeString follows the current culture and drops seconds,
                                // so the offsets are the only millisecond-precise timing in each
                                // event.
                                writer.WriteString(RemoveInvalidXMLChars(data.Time.ToShortTimeString()));
                                writer.WriteEndElement();
                                writer.WriteStartElement("StartOffset");
                                writer.WriteString(data.StartOffset.ToString());
                                writer.WriteEndElement();
                                writer.WriteStartElement("EndOffset");
                                writer.WriteString(data.EndOffset.ToString());
                                writer.WriteEndElement();
                                writer.WriteStartElement("Transcribe");
                                // With the default TranscribeStartRec of "False", the start record
                                // is written as FALSE.
                                writer.WriteString(RemoveInvalidXMLChars(data.Transcribe.ToUpper()));
                                writer.WriteEndElement();
                            }
                            writer.WriteEndElement();
                            if (debugging)
                            {

                                AppendLog("ATTEMPTED GUID: " + CurrentGuid + " SUCCESSFUL");
                            }
                        }
                        writer.WriteEndElement();

                    }
                    writer.WriteEndElement();

                    writer.WriteEndDocument();
                }
            }
            catch (Exception ex)
            {
                AppendLog(ex.ToString());
                // The exit code is set here so the finally block passes 1 to Environment.Exit when
                // writing failed.
                Environment.ExitCode = 1;
                if (debugging)
                {
                    AppendLog("LAST ATTEMPTED GUID: UNSUCCESSFUL");
                }

            }
            finally
            {
                Console.WriteLine("Closing app...");
                AppendLog("Closing App...");
                // This runs on success and on failure alike, so the process always ends once the
                // timer fires (exit code 1 when the file could not be written). That is why Main
                // only needs to block on ReadLine.
                Environment.Exit(Environment.ExitCode);

            }

        }
    }

    /// <summary>
    /// A BackgroundWorker whose DoWork body is a UDP receive loop, with Abort to stop that loop
    /// from another thread.
    /// </summary>
    public class AbortableBackgroundWorker : BackgroundWorker
    {
        private Thread workerThread;

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            AppendLog("Doing Work...");
            // The thread is recorded before the socket is opened, so Abort has a thread to target
            // for the whole time the loop runs.
            workerThread = Thread.CurrentThread;
            try
            {
                base.OnDoWork(e);
                // The client binds to the port on all local addresses; a failure here is not
                // caught in this method, so BackgroundWorker captures it, no events are received,
                // and the timer still writes a file with only the start record.
                UdpClient listener = new UdpClient(Program.port);

                while (true)
                {

                    // Receive overwrites this endpoint with the sender's address, which is what
                    // the ignore message logs.
                    IPEndPoint groupEp = new IPEndPoint(IPAddress.Any, Program.port);
                    Byte[] receiveBytes = listener.Receive(ref groupEp);
                    Console.Clear();

                    // ASCII decoding turns any byte above 127 into '?'; "A|B|C|D|E" yields five
                    // fields, of which only the first four are used.
                    string[] padFields = Encoding.ASCII.GetString(receiveBytes).Split('|');

                    if (Program.debugging)
                    {
                        foreach (var field in padFields)
                        {
                            Console.WriteLine(field);
                            AppendLog(field);
                        }
                    }

                    // An empty datagram splits into one empty field and is dropped here, as is
                    // anything with fewer than three separators.
                    if (padFields.Length < 4)
                    {
                        AppendLog("Ignoring datagram with " + padFields.Length + " field(s) from " + groupEp);
                        continue;
                    }

                    // One reading serves as both the new event's StartOffset and the previous
                    // event's EndOffset, so consecutive events abut with no gap.
                    var eventOffset = Program.stopwatch.ElapsedMilliseconds;

                    ProgramAssociatedData programAssociatedData = new ProgramAssociatedData
                    {
                        Index = Program.eventIndex,
                        EventType = padFields.GetValue(0).ToString(),
                        Pad1 = padFields.GetValue(1).ToString(),
                        Pad2 = padFields.GetValue(2).ToString(),
                        Time = DateTime.Now,
                        StartOffset = eventOffset,
                        Transcribe = padFields.GetValue(3).ToString()
                    };

                    if (Program.debugging)
                    {
                        Console.WriteLine("programAssociatedData:" + programAssociatedData.ToString());
                        AppendLog("programAssociatedData:" + programAssociatedData.ToString());
                    }


                    //Receive New Event
                    Console.WriteLine("Index = " + programAssociatedData.Index);
                    Console.WriteLine("EventType = " + programAssociatedData.EventType);
                    Console.WriteLine("Pad1 = " + programAssociatedData.Pad1);
                    Console.WriteLine("Pad2 = " + programAssociatedData.Pad2);
                    Console.WriteLine("Time = " + programAssociatedData.Time);
                    Console.WriteLine("StartOffset = " + programAssociatedData.StartOffset);
                    Console.WriteLine("PAD Added...");
                    AppendLog("Index = " + programAssociatedData.Index);
                    AppendLog("EventType = " + programAssociatedData.EventType);
                    AppendLog("Pad1 = " + programAssociatedData.Pad1);
                    AppendLog("Pad2 = " + programAssociatedData.Pad2);
                    AppendLog("Time = " + programAssociatedData.Time);
                    AppendLog("StartOffset = " + programAssociatedData.StartOffset);
                    AppendLog("PAD Added...");
                    lock (Program.ProgramAssociatedData)
                    {
                        Program.ProgramAssociatedData.Add(programAssociatedData);

                        // The previous event is found by Index - 1; for example, event 1 arriving
                        // at 1200 ms sets the start record's EndOffset to 1200.
                        Program.ProgramAssociatedData
                            .Where(p => p.Index == programAssociatedData.Index - 1)
                            .FirstOrDefault()
                            .EndOffset = eventOffset;
                    }

                    // The counter is advanced after the lock is released; this thread is the only
                    // one that changes it once Main has started the worker.
                    Program.eventIndex++;
                    if (Program.debugging)
                    {
                        Console.WriteLine(string.Format("pad Count:{0}", Program.ProgramAssociatedData.Count));
                        AppendLog(string.Format("pad Count:{0}", Program.ProgramAssociatedData.Count));
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // ResetAbort stops the abort from being re-raised, so the worker finishes normally
                // with Cancel set instead of dying with the exception.
                e.Cancel = true;
                Thread.ResetAbort();
                AppendLog("Canceling thread due to TAE");
            }
        }

        /// <summary>
        /// Clearing the field after the first abort makes any later call only log.
        /// </summary>
        public void Abort()
        {
            AppendLog("Abort called by timer");
            if (this.workerThread != null)
            {
                this.workerThread.Abort();
                this.workerThread = null;
            }
        }

        /// <summary>
        /// Writes to the same dated log file as Program.AppendLog, using the same open-append-close
        /// pattern.
        /// </summary>
        public static void AppendLog(string Log)
        {
            // Named Static Function that Appends Log into a file in format (MMDDYYYY).log

            try
            {
                Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "\\Logs\\");
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
            }

            try
            {
                StreamWriter w = File.AppendText(AppDomain.CurrentDomain.BaseDirectory + "\\Logs\\" + DateTime.Now.ToString("MMddyyyy") + ".log");
                w.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " :: " + Log);
                w.Close();
                w.Dispose();
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
            }
        }
    }

    /// <summary>
    /// One recorded event; Index gives its order, and the two offsets are milliseconds from the
    /// shared stopwatch.
    /// </summary>
    class ProgramAssociatedData
    {
        public int Index { get; set; }
        public string EventType { get; set; }
        public string Pad1 { get; set; }
        public string Pad2 { get; set; }
        public DateTime Time { get; set; }
        public long StartOffset { get; set; }
        public long EndOffset { get; set; }
        public string Transcribe { get; set; }

        /// <summary>
        /// This pipe-separated labelled form is used only in console and log output, never in the
        /// XML.
        /// </summary>
        public override string ToString()
        {
            return $"Index:{Index}|EventType:{EventType}|Pad1:{Pad1}|Pad2:{Pad2}|Time:{Time}|StartOffset:{StartOffset}|EndOffset:{EndOffset}|Transcribe:{Transcribe}";
        }
    }
}
