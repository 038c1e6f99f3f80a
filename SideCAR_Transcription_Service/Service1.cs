/*
 * Runs as a Windows service that scans ScanDir for XML descriptors and cuts each event marked for
 * transcription out of the referenced WAV into ProcessingDir. Each segment is then sent for
 * transcription, by Amazon S3 upload or by FTP depending on TranscriptionMode. A repeating timer
 * starts FindandRender, and every licensed scan ends by arming a one-shot timer whose handler
 * collects the results into JSON files in ReturnDir. The scan fills uploadList and the collection
 * reads and clears it, both under scanLock. Collected text goes through rebuildMasterFile, which
 * adds character offsets and AWSHelper entity, key phrase, sentiment and language detection, and
 * reports usage through LambdaLayer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.IO;
using AWSComprehend;
using System.Threading;
using System.Net;
using System.Xml;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Amazon.Comprehend.Model;
using NAudio.Wave;
using System.Timers;
using Timer = System.Timers.Timer;
using Formatting = Newtonsoft.Json.Formatting;

using Amazon.Util;
using System.Diagnostics.Eventing.Reader;
using Amazon.Runtime.Internal.Util;

namespace SideCAR_Transcription_Service
{
    public class Service1 : ServiceBase
    {
        /// <summary>
        /// Taken from the Preamble of the XML file being scanned. When a file has several Preamble
        /// nodes the last one wins, and when it has none the values of the previously scanned file
        /// stay in place.
        /// </summary>
        public String CurrentAudioFileSpec;
        public String CurrentReference;
        /// <summary>
        /// Holds what AWSHelper.UploadFileAsync returned for the last segment. An empty value means
        /// the segment is not queued, and a later scan cuts and uploads it again.
        /// </summary>
        public String CurrentAudioFileS3URL = "";
        /// <summary>
        /// Per-instance work list for the next collection. In aws or default mode it holds the
        /// values returned by the upload; in every other mode it holds the result file name
        /// "&lt;Reference&gt;_&lt;EventId&gt;.wav.json" added during the scan.
        /// </summary>
        private List<string> uploadList = new List<string>();
        /// <summary>
        /// Full ProcessingDir paths of segments already sent; later scans skip a listed segment.
        /// This class only adds to the list, so an entry stays until the process ends.
        /// </summary>
        private static List<string> inProcessFiles = new List<string>();
        /// <summary>
        /// Held by each scan and each collection of results, so a scan never overlaps another scan
        /// or a collection that reads and clears uploadList.
        /// </summary>
        private static readonly object scanLock = new object();
        /// <summary>
        /// Replaced by every scan with a new one-shot timer, so only the most recent one is
        /// referenced here.
        /// </summary>
        public static System.Timers.Timer dTimer;
        /// <summary>
        /// Repeating scan timer with an interval of ScanInterval milliseconds (3600000, one hour,
        /// by default); its ticks arrive on thread-pool threads.
        /// </summary>
        public static System.Timers.Timer iTimer;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Forms timer built with a 1000 ms interval; its Tick handler switches it to ScanInterval
        /// and runs a scan.
        /// </summary>
        private System.Windows.Forms.Timer InitializationTimer;
        public Service1()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            AppendLog("Service Started");

            iTimer = new System.Timers.Timer(Properties.Settings.Default.ScanInterval);
            iTimer.Elapsed += new ElapsedEventHandler(iTimer_tick);
            iTimer.AutoReset = true;
            iTimer.Enabled = true;

            if (iTimer.Enabled)
            {
                AppendLog("iTimer Initialized: " + iTimer.Interval);
            }
            else
            {
                AppendLog("Error initializing iTimer");
            }
            // The first scan runs straight away on the thread that started the service instead of
            // waiting a full ScanInterval, so OnStart returns only after that scan ends.
            lock (scanLock) FindandRender();
        }

        protected override void OnStop()
        {
            AppendLog("Service Stopping");
        }

        //Logging for running processes

        public static void AppendLog(string Log)
        {
            // Creates the Logs folder under the application base directory on every call;
            // CreateDirectory does nothing when the folder already exists. Any failure only goes
            // to the console, so logging never throws into its caller.
            try
            {
                System.IO.Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "\\Logs\\");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            try
            {
                // One log file per day, named by month, day and year; the time uses a 24-hour
                // clock.
                StreamWriter sw = System.IO.File.AppendText(AppDomain.CurrentDomain.BaseDirectory + "\\Logs\\" + DateTime.Now.ToString("MMddyyyy") + ".log");
                // Each entry is one line: a sortable timestamp, " :: " and the message. If the
                // file cannot be opened or written, the failure is only reported to the console
                // and that entry is lost.
                sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " :: " + Log);
                sw.Close();
                sw.Dispose();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Resolves both paths to absolute form and checks, ignoring case, that the file path
        /// starts with the folder plus a backslash; the added backslash stops a sibling such as
        /// "C:\Scan2\a.wav" from matching "C:\Scan". For example, "C:\Scan" with "C:\Scan\..\a.wav"
        /// resolves to "C:\a.wav" and gives false, and any exception from path resolution also
        /// gives false.
        /// </summary>
        private static bool StaysInFolder(string baseDir, string filePath)
        {
            try
            {
                string root = Path.GetFullPath(baseDir + @"\");
                string full = Path.GetFullPath(filePath);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        //Check WAV FIle duration
        public static TimeSpan GetWavFileDuration(string fileName)
        {
            // NAudio derives TotalTime from the data length and the format's average byte rate.
            // The reader is disposed before returning, and a missing or non-WAV file throws to the
            // caller.
            using (WaveFileReader wr = new WaveFileReader(fileName))
                return wr.TotalTime;
        }

        /// <summary>
        /// One scan pass, called with scanLock held. After the licence gate, each *.xml file is
        /// read, and each event with Transcribe true is cut, measured and sent unless its result
        /// JSON exists in ReturnDir or its segment is in inProcessFiles. Any exception the
        /// per-event handlers do not catch ends the pass at that point, skipping the remaining XML
        /// files too, but the finally block still arms the collection timer.
        /// </summary>
        public void FindandRender()
        {
            LambdaLayer.LicenseCheck();
            // Convert.ToDateTime parses Expiration with the current culture, and scanning proceeds
            // only when that moment is strictly later than the local time now. A licence check or
            // parse failure throws out of this method, because these two lines sit outside the
            // try.
            if (Convert.ToDateTime(LambdaLayer.RetVal("Expiration")) > DateTime.Now)
            {
                try
                {
                    AppendLog("FindandRender initiated");
                    string path = Properties.Settings.Default.ScanDir;
                    DirectoryInfo dir = new DirectoryInfo(path);
                    // GetFiles without a search option looks only at the top level of ScanDir.
                    foreach (System.IO.FileInfo f in dir.GetFiles("*.xml"))
                    {
                        AppendLog(f.ToString());

                        XmlDocument xdPreamble = new XmlDocument();
                        xdPreamble.Load(path + "\\" + f.Name);
                        AppendLog(path + "\\" + f.Name);

                        // retrieve preabmle xml section
                        XmlNodeList xnlPreamble = xdPreamble.SelectNodes("/sidecar/Preamble");
                        // A missing AudioFileSpec or Reference child makes the indexer return null
                        // and the InnerText access throw, which ends the whole pass through the
                        // outer catch.
                        foreach (XmlNode node in xnlPreamble)
                        {
                            CurrentAudioFileSpec = node["AudioFileSpec"].InnerText;
                            CurrentReference = node["Reference"].InnerText;
                        }
                        AppendLog(CurrentAudioFileSpec);
                        AppendLog(CurrentReference);

                        //file must be explicit in location to open, current working location is not the xml file path.
                        XmlDocument xmlEvent = new XmlDocument();
                        xmlEvent.Load(path + "\\" + f.Name);
                        AppendLog(path + "\\" + f.Name);

                        // Each Event under /sidecar/Events is handled in document order. All five
                        // child elements read below must be present, or the pass ends in the outer
                        // catch.
                        XmlNodeList xnlEvent = xmlEvent.SelectNodes("/sidecar/Events/Event");

                        //read all the events
                        foreach (XmlNode node in xnlEvent)
                        {
                            string EventType = node["AudioEventType"].InnerText;
                            string EventID = node["EventId"].InnerText;
                            string StartOffset = node["StartOffset"].InnerText;
                            string EndOffset = node["EndOffset"].InnerText;
                            // Convert.ToBoolean accepts only "true" or "false" in any letter case;
                            // anything else throws FormatException and ends the pass.
                            bool Transcribe = Convert.ToBoolean(node["Transcribe"].InnerText);
                            AppendLog("AudioEventType: " + EventType);
                            AppendLog("EventId: " + EventID);
                            AppendLog("StartOffset: " + StartOffset);
                            AppendLog("EndOffset: " + EndOffset);
                            AppendLog("Transcribe: " + Transcribe);
                            if (Transcribe)
                            {
                                AppendLog("Include " + EventID);
                                // The three paths built from CurrentAudioFileSpec,
                                // CurrentReference and EventID must each resolve inside their
                                // configured folder. A Reference such as "..\x" would place the
                                // segment outside ProcessingDir, so the event is skipped without
                                // cutting or uploading.
                                if (!StaysInFolder(Properties.Settings.Default.ScanDir, Properties.Settings.Default.ScanDir + @"\" + CurrentAudioFileSpec)
                                    || !StaysInFolder(Properties.Settings.Default.ProcessingDir, Properties.Settings.Default.ProcessingDir + @"\" + CurrentReference + @"_" + EventID + @".wav")
                                    || !StaysInFolder(Properties.Settings.Default.ReturnDir, Properties.Settings.Default.ReturnDir + @"\" + CurrentReference + @"_" + EventID + @".wav.json"))
                                {
                                    AppendLog("File name for " + EventID + " points outside the configured folders; skipping");
                                    continue;
                                }
                                //Check if a file exists; If not, continue

                                if (File.Exists(Properties.Settings.Default.ReturnDir + "\\" + CurrentReference + "_" + EventID + ".wav.json"))
                                {
                                    AppendLog("JSON exists; skipping");
                                }
                                else if (inProcessFiles.Contains(Properties.Settings.Default.ProcessingDir + "\\" + CurrentReference + "_" + EventID + ".wav"))
                                {
                                    AppendLog(Properties.Settings.Default.ProcessingDir + "\\" + CurrentReference + "_" + EventID + ".wav being processed; skipping");
                                }
                                else
                                {
                                    try
                                    {
                                        String audioInputFile = Properties.Settings.Default.ScanDir + @"\" + CurrentAudioFileSpec;
                                        String audioOutputFile = Properties.Settings.Default.ProcessingDir + @"\" + CurrentReference + @"_" + EventID + ".wav";
                                        // StartOffset and EndOffset are milliseconds into the
                                        // source file, parsed with the current culture. For
                                        // StartOffset "5000" and EndOffset "12500" the cut starts
                                        // at 5 s and lasts 7.5 s.
                                        TimeSpan TSStartOffset = TimeSpan.FromMilliseconds(Convert.ToDouble(StartOffset));
                                        TimeSpan TSDuration = TimeSpan.FromMilliseconds(Convert.ToDouble(EndOffset) - Convert.ToDouble(StartOffset));
                                        using (var reader = new WaveFileReader(audioInputFile))
                                        {
                                            AppendLog("Reading: " + audioInputFile);

                                            // Setting CurrentTime moves the reader to the start
                                            // offset before any bytes are copied.
                                            reader.CurrentTime = TSStartOffset;

                                            // The byte count is the average byte rate times the
                                            // duration, truncated to int and rounded down to a
                                            // whole block so no partial sample frame is written;
                                            // at 44100 bytes per second with BlockAlign 2, 0.25 s
                                            // gives 11025 and then 11024. When EndOffset is not
                                            // after StartOffset the count is not positive, the
                                            // loop below never runs and the output holds no audio.
                                            int bytesRemaining = (int)(reader.WaveFormat.AverageBytesPerSecond * TSDuration.TotalSeconds);
                                            bytesRemaining -= bytesRemaining % reader.WaveFormat.BlockAlign;

                                            // The copy buffer holds four seconds of audio, so long
                                            // segments are copied in four-second chunks and the
                                            // last chunk is trimmed to what remains.
                                            var buffer = new byte[reader.WaveFormat.AverageBytesPerSecond * 4];

                                            // WaveFileWriter creates or overwrites the segment
                                            // file with the source format; its header is completed
                                            // when the using block disposes it.
                                            using (var writer = new WaveFileWriter(audioOutputFile, reader.WaveFormat))
                                            {
                                                AppendLog("Writing: " + audioOutputFile);
                                                while (bytesRemaining > 0)
                                                {
                                                    int bytesToRead = Math.Min(buffer.Length, bytesRemaining);
                                                    int bytesRead = reader.Read(buffer, 0, bytesToRead);
                                                    // If the source ends before EndOffset the copy stops
                                                    // early and the segment is shorter than requested.
                                                    if (bytesRead == 0)
                                                        break;
                                                    writer.Write(buffer, 0, bytesRead);
                                                    bytesRemaining -= bytesRead;
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception Ex)
                                    {
                                        AppendLog(Ex.Message);
                                    }
                                }

                                if (inProcessFiles != null)
                                {
                                    AppendLog(inProcessFiles.Count + @"files Processed.");
                                }
                                else
                                {
                                    AppendLog("Processing first file");
                                }

                                // Checked again because the cut above may have failed; the
                                // duration is then read from whichever segment file exists, and the
                                // event is skipped if none does.
                                if (File.Exists(Properties.Settings.Default.ReturnDir + "\\" + CurrentReference + "_" + EventID + ".wav.json"))
                                {
                                    AppendLog("JSON exists; skipping");
                                }
                                else if (inProcessFiles.Contains(Properties.Settings.Default.ProcessingDir + @"\" + CurrentReference + @"_" + EventID + @".wav"))
                                {
                                    AppendLog(Properties.Settings.Default.ProcessingDir + @"\" + CurrentReference + @"_" + EventID + @".wav being processed; skipping");
                                }
                                else if (File.Exists(Properties.Settings.Default.ProcessingDir + @"\" + CurrentReference + @"_" + EventID + @".wav"))
                                {
                                    AppendLog("WAV file duration: " + GetWavFileDuration(Properties.Settings.Default.ProcessingDir + @"\" + CurrentReference + @"_" + EventID + @".wav"));
                                    AddLenToRDS(GetWavFileDuration(Properties.Settings.Default.ProcessingDir + @"\" + CurrentReference + @"_" + EventID + @".wav"));
                                    try
                                    {
                                        try
                                        {
                                            // The result file name is queued first. The aws branch
                                            // swaps it for the upload's return value; for encap3
                                            // or an unrecognised mode it stays in uploadList.
                                            uploadList.Add(CurrentReference + @"_" + EventID + @".wav.json");
                                            // TranscriptionMode is compared in lower case, and
                                            // "aws" and "default" take the same path.
                                            if (Properties.Settings.Default.TranscriptionMode.ToLower() == "aws" || Properties.Settings.Default.TranscriptionMode.ToLower() == "default")
                                            {
                                                String bucketName = Properties.Settings.Default.s3TranscribeBucketName;
                                                string inputFileName = Properties.Settings.Default.ProcessingDir + @"\" + CurrentReference + @"_" + EventID + @".wav";
                                                uploadList.Remove(CurrentReference + @"_" + EventID + @".wav.json");
                                                CurrentAudioFileS3URL = global::AWSComprehend.AWSHelper.UploadFileAsync(bucketName, inputFileName);


                                                // Only a non-empty upload result queues the segment
                                                // for collection and marks it in process; otherwise
                                                // the next pass cuts and uploads it again.
                                                if (!string.IsNullOrEmpty(CurrentAudioFileS3URL))
                                                {
                                                    uploadList.Add(CurrentAudioFileS3URL);
                                                    inProcessFiles.Add(Properties.Settings.Default.ProcessingDir + @"\" + CurrentReference + @"_" + EventID + @".wav");
                                                    AppendLog(Properties.Settings.Default.ProcessingDir + @"\" + CurrentReference + @"_" + EventID + @".wav Added for processing");
                                                }
                                            }
                                            else if (Properties.Settings.Default.TranscriptionMode.ToLower() == "encap4")
                                            {

                                                // The segment goes by FTP STOR under the name
                                                // "<Reference>_<EventId>.wav" and is marked in
                                                // process only after UploadFile returns. A failed
                                                // upload throws to the catch below and leaves it
                                                // unmarked for the next pass.
                                                using (WebClient client = new WebClient())
                                                {
                                                    client.Credentials = new NetworkCredential("<FTP_USER>", "<FTP_PASSWORD>");
                                                    client.UploadFile("ftp://ftp-server.example//" + CurrentReference + @"_" + EventID + @".wav", "STOR", Properties.Settings.Default.ProcessingDir + @"\" + CurrentReference + @"_" + EventID + @".wav");
                                                    inProcessFiles.Add(Properties.Settings.Default.ProcessingDir + @"\" + CurrentReference + @"_" + EventID + @".wav");
                                                }
                                            }
                                            else if (Properties.Settings.Default.TranscriptionMode.ToLower() == "encap3")
                                            {
                                                AppendLog("[enCap3] mode not supported by this version. Contact support for more information.");
                                            }
                                        }
                                        catch (Exception Ex)
                                        {
                                            AppendLog(Ex.Message);
                                        }
                                    }
                                    finally
                                    {
                                        AppendLog("File uploaded to cloud server [" + Properties.Settings.Default.TranscriptionMode + "]");
                                    }
                                }
                            }
                            else
                            {
                                AppendLog("Do not include " + EventID);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    AppendLog(ex.Message);
                }
                finally
                {
                    // The finally block runs even when the pass ended on an exception, so every
                    // pass that clears the licence check arms a collection.
                    AppendLog("FindandRender complete. Starting delayTimer.");
                    // Each scan creates a new one-shot timer, so the delays of two scans can
                    // overlap; their collections then run one after the other, and the later one
                    // finds only what was added since the earlier one cleared uploadList.
                    dTimer = new System.Timers.Timer(Properties.Settings.Default.TranscriptProcessTime);
                    dTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
                    dTimer.AutoReset = false;
                    // AutoReset false makes the timer fire once; OnTimedEvent then runs on a
                    // thread-pool thread after TranscriptProcessTime milliseconds (60000 by
                    // default).
                    dTimer.Enabled = true;
                }
            }
            else
            {
                // An expired licence skips both the scan and the collection timer. iTimer keeps
                // running, so the check repeats at the next interval.
                AppendLog("License expired; no audio transcription available.");
            }
        }

        /// <summary>
        /// For each name in uploadList, downloads the file of that name from the results folder of
        /// the FTP host, writes it into ReturnDir under the same name and rebuilds it in place. The
        /// caller holds scanLock, so no scan can add to uploadList while it is enumerated here,
        /// which would make the foreach throw. A failed entry is logged and the loop moves on.
        /// </summary>
        public void DownloadAllFromFTP()
        {
            AppendLog("Download List Called for: " + Properties.Settings.Default.TranscriptionMode);
            foreach (string f in uploadList)
            {
                try
                {
                    string outFile = Properties.Settings.Default.ReturnDir + @"\" + f;

                    string host = "ftp://ftp-server.example//";
                    string ftpLocation = "/ftp//sg//results//" + f;
                    string fullFileName = host + ftpLocation;
                    using (WebClient client = new WebClient())
                    {
                        client.Credentials = new NetworkCredential("<FTP_USER>", "<FTP_PASSWORD>");
                        // DownloadData reads the whole result into memory; File.Create below
                        // replaces any older file of the same name.
                        byte[] fileData = client.DownloadData(fullFileName);

                        using (FileStream file = File.Create(outFile))
                        {
                            file.Write(fileData, 0, fileData.Length);
                            file.Close();
                        }
                    }

                    if (!string.IsNullOrEmpty(outFile))
                    {
                        AppendLog("Reading file from physical location: " + outFile);
                        string AudioOutputJSON = File.ReadAllText(outFile);
                        AppendLog("AOJ created from read bytes.");
                        Thread.Sleep(500);
                        // An empty download is left on disk as is and not rebuilt.
                        if (!string.IsNullOrEmpty(AudioOutputJSON))
                        {
                            rebuildMasterFile(outFile, AudioOutputJSON);
                        }
                    }
                    else
                    {
                        AppendLog("File Path not set in configuration.");
                    }
                }
                catch (Exception Ex)
                {
                    AppendLog("File failed: " + f);
                    AppendLog(Ex.Message);
                }
            }
            // The count is logged before Clear, so it is the number of entries attempted, not the
            // number that succeeded; the list is cleared whether or not each entry succeeded.
            AppendLog("Downloading complete. " + uploadList.Count + " files processed.");

            uploadList.Clear();
            if (uploadList.Count == 0) { AppendLog("uploadList cleared successfully."); }
            else { AppendLog("Error clearing uploadList, restart SideCAR Transcription Service before proceeding."); }
        }

        /// <summary>
        /// Returns the string at job.lang, copied character by character. It returns an empty
        /// string when the JSON does not parse, has no job object or has no lang, since each of
        /// those throws into the catch.
        /// </summary>
        private static string DetectLanguageFromJSONFile(string audioJson)
        {
            string processingString = "";
            try
            {
                JObject documentRoot = JObject.Parse(audioJson);
                var lang = documentRoot.Value<JObject>("job").Value<string>("lang");

                AppendLog("Getting Language from json file");
                foreach (char chr in lang)
                {
                    processingString = processingString + chr;
                }
                AppendLog(@"Language found as """ + processingString + @"""");

            }
            catch (Exception ex)
            {
                AppendLog("An Error has occured while building input string from file.");
                AppendLog("Exception " + ex.ToString());
            }
            return processingString;
        }


        /// <summary>
        /// Expects a top-level object whose "words" array holds objects with a "name", plus
        /// job.lang. Top-level properties are copied in order into a new object, and each word
        /// gains character offsets into the text BuildInputJson joins. Right after "words" come
        /// entities, keyphrases, sentiment and language from AWSHelper. The result overwrites
        /// MaterFileCompletePath; a document with no words property is only re-indented and reports
        /// no word units.
        /// </summary>
        private static void rebuildMasterFile(string MaterFileCompletePath, string AudioOutputJSON)
        {

            string inputString = BuildInputJson(AudioOutputJSON);
            string inputLanguage = DetectLanguageFromJSONFile(AudioOutputJSON);
            string indentedJson = "";
            JObject mainDocumentRoot = JObject.Parse(AudioOutputJSON);

            JObject resultsJObj = new JObject();

            //Update Start & End Timestamps on detected words

            foreach (var item in mainDocumentRoot.Children())
            {
                // The property name is matched in upper case, so "words" in any letter case is
                // treated as the word list here.
                if (((JProperty)item).Name.ToUpper() == "WORDS")
                {
                    int iStartOffset = Properties.Settings.Default.StartOffsetCol;
                    int iEndOffset = 0;
                    decimal iWordCount = 0;
                    // Offsets count characters in the joined text, starting at StartOffsetCol with
                    // one space between words. With the default 1, "Hi" gets 1 to 3 and "there"
                    // gets 4 to 9, so endOffset is one past the last character.
                    foreach (JToken wordToken in item.Values())
                    {
                        iWordCount = iWordCount + 1;
                        iEndOffset = iStartOffset + wordToken["name"].ToString().Length;
                        // startOffset is appended after the word's last property and endOffset
                        // after that, so each word ends with startOffset then endOffset.
                        wordToken.Last.AddAfterSelf(new JProperty("startOffset", iStartOffset));
                        wordToken.Last.AddAfterSelf(new JProperty("endOffset", iEndOffset));
                        iStartOffset = iEndOffset + 1;
                    }
                    AppendLog("WORDCOUNT: " + iWordCount.ToString());
                    // Word units are reported each time a file is rebuilt.
                    AddWordsToRDS(iWordCount);
                }

                //JProperty childJProp : if a word has finished, the next words should start 1 spaces after its end.

                resultsJObj.Add(item);

                if (((JProperty)item).Name.ToUpper() == "WORDS")
                {
                    // Detection uses the joined text and the job.lang value. Each result is
                    // serialised and parsed back into a plain JSON token before it is inserted.
                    var entity_JSON = JsonConvert.SerializeObject(AWSHelper.DetectEntity(inputString, inputLanguage));
                    indentedJson = JToken.Parse(entity_JSON).ToString(Formatting.Indented);
                    var analysis = JsonConvert.DeserializeObject(entity_JSON);
                    // resultsJObj.Last is the words property just added, and each insert becomes
                    // the new last property. The order is therefore words, entities, keyphrases,
                    // sentiment, language, followed by any top-level properties that come after
                    // words in the source.
                    resultsJObj.Last.AddAfterSelf(new JProperty("entities", analysis));
                    AppendLog("Detected Entities ================ ");
                    AppendLog(indentedJson);
                    //--------------------------------------------
                    var keyphrase_JSON = JsonConvert.SerializeObject(AWSHelper.DetectKeyPhrase(inputString, inputLanguage));
                    indentedJson = JToken.Parse(keyphrase_JSON).ToString(Formatting.Indented);
                    analysis = JsonConvert.DeserializeObject(keyphrase_JSON);
                    resultsJObj.Last.AddAfterSelf(new JProperty("keyphrases", analysis));
                    AppendLog("Detected Key Phrases ================ ");
                    AppendLog(indentedJson);
                    //---------------------------------------------
                    var sentiment_JSON = JsonConvert.SerializeObject(AWSHelper.DetectSentiment(inputString, inputLanguage));
                    indentedJson = JToken.Parse(sentiment_JSON).ToString(Formatting.Indented);
                    analysis = JsonConvert.DeserializeObject(sentiment_JSON);
                    resultsJObj.Last.AddAfterSelf(new JProperty("sentiment", analysis));
                    AppendLog("Detected Sentiment ================ ");
                    AppendLog(indentedJson);
                    //---------------------------------------------
                    var language_JSON = JsonConvert.SerializeObject(AWSHelper.DetectDominent(inputString));
                    indentedJson = JToken.Parse(language_JSON).ToString(Formatting.Indented);
                    analysis = JsonConvert.DeserializeObject(language_JSON);
                    resultsJObj.Last.AddAfterSelf(new JProperty("language", analysis));
                    AppendLog("Detected Sentiment ================ ");
                    AppendLog(indentedJson);
                }

            }
            string updatedFile = JsonConvert.SerializeObject(resultsJObj, Formatting.Indented);
            File.WriteAllText(MaterFileCompletePath, updatedFile);
        }

        /// <summary>
        /// Joins every word's name with a space after each, so "Hi" and "there" give "Hi there ". A
        /// parse error or missing words array throws into the catch and returns an empty string. An
        /// error part way through returns whatever was joined before it.
        /// </summary>
        private static string BuildInputJson(string audioJson)
        {
            string processingString = "";
            try
            {

                var textCollection = JObject.Parse(audioJson).Value<JArray>("words").Values<string>("name");

                AppendLog("Building words from Json file");

                foreach (string wordName in textCollection)
                {
                    processingString = processingString + wordName.ToString() + " ";
                }
                AppendLog(@"Sentence composed as """ + processingString + @"""");

            }
            catch (Exception ex)
            {
                AppendLog("An Error has occured while building input string from file.");
                AppendLog("Exception " + ex.ToString());
            }
            return processingString;
        }

        private static string AWSComprehend(string inputText)
        {
            return "";
        }

        /// <summary>
        /// Runs on a thread-pool thread when a scan's one-shot timer fires, under scanLock so it
        /// never overlaps a scan. TranscriptionMode is read again here, so the collection follows
        /// the mode current at that moment. For encap3 or an unrecognised mode nothing is collected
        /// and uploadList is left as it is.
        /// </summary>
        public void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            AppendLog("Delay Timer: tick");
            AppendLog("Using OTE method");
            if (Properties.Settings.Default.TranscriptionMode.ToLower() == "aws" || Properties.Settings.Default.TranscriptionMode.ToLower() == "default")
            {
                lock (scanLock) DownloadFileFromS3();
            }
            else if (Properties.Settings.Default.TranscriptionMode.ToLower() == "encap4")
            {
                lock (scanLock) DownloadAllFromFTP();
            }
            else if (Properties.Settings.Default.TranscriptionMode.ToLower() == "encap3")
            {
                AppendLog("[enCap3] mode not supported by this version. Contact support for more information.");
            }
        }

        //Add Evetn Input json With Entities, keyphrases, detectsentiment
        private void DownloadFileFromS3()
        {
            // For each entry, AWSHelper.Transcribe is given the entry, "wav" and the bucket, and
            // the object it names is read back from the same bucket; non-empty content is reshaped
            // and written to ReturnDir. Failures are logged per entry, and the list is cleared
            // afterwards whether or not each entry succeeded.
            AppendLog("Download List Called for AWS");

            foreach (string f in uploadList)
            {
                try
                {
                    string bucketName = Properties.Settings.Default.s3TranscribeBucketName;
                    string transcribeName = AWSHelper.Transcribe(f, "wav", bucketName);
                    var fileContent = AWSHelper.ReadS3(transcribeName, bucketName);
                    if (!string.IsNullOrEmpty(fileContent))
                    {
                        ReArchitectFileFormat(f, fileContent);
                    }
                    else
                    {
                        AppendLog("File Content not found from AWS");
                    }
                }
                catch (Exception Ex)
                {
                    AppendLog("File failed: " + f);
                    AppendLog(Ex.Message);
                }
            }
            AppendLog("Downloading complete. " + uploadList.Count + " files processed.");

            uploadList.Clear();
            if (uploadList.Count == 0) { AppendLog("uploadList cleared successfully."); }
            else { AppendLog("Error clearing uploadList, restart SideCAR Transcription Service before proceeding."); }
        }

        /// <summary>
        /// Converts the transcription JSON (results.items and results.transcripts) into the
        /// words-and-job shape rebuildMasterFile expects. It writes that to ReturnDir under the
        /// source file name plus ".json", then rebuilds the file. The plain version is written
        /// first, so it stays on disk if the rebuild throws.
        /// </summary>
        private static void ReArchitectFileFormat(string SourceURL, string AudioInputJSON)
        {
            inputJSON finalJSON = new inputJSON();
            var jobj = JObject.Parse(AudioInputJSON);
            var allItemCollections = jobj.Root["results"]["items"];
            double dDurationSeconds = 0;

            //loop in the actual documentRoot here

            foreach (var item in allItemCollections)
            {
                word newWord = new word();
                // Items without both times keep a null duration. For start 1.25 and end 1.75 the
                // duration is 0.5 and dDurationSeconds becomes 1.75, so after the loop it holds
                // the end time of the last timed item.
                if (!string.IsNullOrEmpty(Convert.ToString(item["end_time"])) && !string.IsNullOrEmpty(Convert.ToString(item["start_time"])))
                {
                    newWord.duration = Convert.ToString(Convert.ToDouble(item["end_time"]) - Convert.ToDouble(item["start_time"]));
                    dDurationSeconds = Convert.ToDouble(item["start_time"]) + Convert.ToDouble(newWord.duration);
                }

                // Each item uses its first alternative only; an item without alternatives throws
                // and fails the whole entry.
                newWord.confidence = Convert.ToString(item["alternatives"][0]["confidence"]);
                newWord.name = Convert.ToString(item["alternatives"][0]["content"]);
                // time stays null for items without a start_time; such items are still added as
                // words.
                if (!string.IsNullOrEmpty(Convert.ToString(item["start_time"])))
                {
                    newWord.time = Convert.ToString(item["start_time"]);
                }

                finalJSON.words.Add(newWord);


            }
            // An empty result list throws at language[0], which fails the entry in
            // DownloadFileFromS3's catch.
            List<DominantLanguage> language = AWSHelper.DetectDominent(jobj.Root["results"]["transcripts"][0].ToString());
            job newJobObj = new job();
            // "F" is the current culture's full date and time pattern.
            newJobObj.created_at = DateTime.Now.ToString("F");
            newJobObj.lang = language[0].LanguageCode;
            // For a source ending in "abc_7.wav", name is "abc_7" and the output is
            // ReturnDir\abc_7.wav.json. That is the same path the scan checks when the uploaded
            // file's name is "<Reference>_<EventId>.wav".
            newJobObj.name = Path.GetFileNameWithoutExtension(GetFileNameFromUrl(SourceURL));
            newJobObj.duration = dDurationSeconds; 

            finalJSON.job = newJobObj;
            finalJSON.format = "1.0";
            string transcriptJson = JsonConvert.SerializeObject(finalJSON, Formatting.Indented);
            string MasterFileCompletePath = Properties.Settings.Default.ReturnDir + @"\" + GetFileNameFromUrl(SourceURL) + @".json";
            File.WriteAllText(MasterFileCompletePath, transcriptJson);
            rebuildMasterFile(MasterFileCompletePath, transcriptJson);
        }

        /// <summary>
        /// An absolute URL gives the last segment of its path; anything else is resolved against a
        /// fixed S3 endpoint, so "folder/a.wav" gives "a.wav". LocalPath is unescaped, so "%20"
        /// becomes a space.
        /// </summary>
        public static string GetFileNameFromUrl(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                uri = new Uri(new Uri(@"https://s3.us-east-2.amazonaws.com/"), url);
            }
            return Path.GetFileName(uri.LocalPath);
        }

        /// <summary>
        /// Switches the Forms timer from its 1000 ms start interval to ScanInterval, then scans
        /// under scanLock.
        /// </summary>
        private void InitializationTimer_Tick(object sender, EventArgs e)
        {
            AppendLog("Initialization Timer: tick");
            InitializationTimer.Interval = Properties.Settings.Default.ScanInterval; // 1 hour
            InitializationTimer.Enabled = true;
            lock (scanLock) FindandRender();
        }

        public void iTimer_tick(object sender, EventArgs e)
        {
            AppendLog("Initialization Timer: itick");
            // A tick that comes while a scan or a collection runs waits for it to end.
            lock (scanLock) FindandRender();
        }

        /// <summary>
        /// Rounds the word count up to whole hundreds: 0 words give 0 units, 100 give 1, 101 give
        /// 2.
        /// </summary>
        public static void AddWordsToRDS(decimal wordCount)
        {
            decimal TU = Math.Ceiling(wordCount / 100);
            LambdaLayer.AddUnit("WordUnits", TU);
        }

        /// <summary>
        /// Reports fractional minutes without rounding, so a 90-second segment adds 1.5.
        /// </summary>
        public static void AddLenToRDS(TimeSpan length)
        {
            double TU = length.TotalMinutes;
            LambdaLayer.AddUnit("TranscriptionMinutes", Convert.ToDecimal(TU));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the components container, which Dispose later releases, and the Forms timer, and
        /// sets ServiceName to "Service1".
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.InitializationTimer = new System.Windows.Forms.Timer(this.components);
            // 
            // InitializationTimer
            // 
            this.InitializationTimer.Interval = 1000;
            this.InitializationTimer.Tick += new System.EventHandler(this.InitializationTimer_Tick);
            // 
            // Service1
            // 
            this.ServiceName = "Service1";
        }
    }

    /// <summary>
    /// Serialised as the "job" object; DetectLanguageFromJSONFile later reads its lang property.
    /// </summary>
    public class job
    {
        public string lang { get; set; }
        public string name { get; set; }
        public double duration { get; set; }
        public string created_at { get; set; }
    }

    /// <summary>
    /// ReArchitectFileFormat adds none, so speakers is written as an empty array.
    /// </summary>
    public class speaker
    {
        public string duration { get; set; }
        public object confidence { get; set; }
        public string name { get; set; }
        public string time { get; set; }
    }

    /// <summary>
    /// One transcribed item; duration and time stay null for items without timing.
    /// </summary>
    public class word
    {
        public string duration { get; set; }
        public string confidence { get; set; }
        public string name { get; set; }
        public string time { get; set; }
    }

    /// <summary>
    /// Serialised with its four public fields as the top-level properties job, speakers, words and
    /// format.
    /// </summary>
    public class inputJSON
    {
        public job job = new job();
        public List<speaker> speakers = new List<speaker>();
        public List<word> words = new List<word>();
        public string format = "";
    }
}
