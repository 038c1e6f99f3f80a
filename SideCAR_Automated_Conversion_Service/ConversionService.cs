/*
 * Finds audio recordings whose sidecar XML manifests have expired while still in WAV format, has a
 * remote WCF audio service convert each one to MP3, then marks the manifest as MP3 and can delete
 * the WAV. A timer, plus one run at start-up, calls CheckforExpired, which fills the static
 * uploadList with reference names and hands its count to ConverttoMP3. ConverttoMP3 converts the
 * listed files one at a time through callingCVTservice and then empties the list.
 * callingCVTservice builds a client at run time from the service's WSDL and calls its Convert
 * operation. Every step writes progress to a daily log through AppendLog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;


namespace SideCAR_Automated_Conversion_Service
{
    //Main service code

    public partial class ConversionService : ServiceBase
    {
        //Declarations
        public static List<string> uploadList = new List<string>();

        public ConversionService()
        {
            // Builds the timer with a fixed interval and enables it; OnStart replaces that
            // interval with the configured one.
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            AppendLog("OnStart");      
            // ScanInterval is in minutes: the default 240 gives 240 × 60000 = 14,400,000 ms, or
            // four hours. The int product stays in range only up to 35791 minutes.
            IntervalTimer.Interval = (Properties.Settings.Default.ScanInterval * 60000);
            IntervalTimer.Enabled = true;
            IntervalTimer.Start();
            // Runs one scan straight away, so expired files are handled without waiting a full
            // interval for the first tick.
            CheckforExpired();
        }

        protected override void OnStop()
        {
            AppendLog("Service Stopped");
        }

        /// <summary>
        /// Appends one timestamped line to a log file named by the current month, day and year
        /// under Logs in the service's base directory, so each day gets its own file. Failures are
        /// written to the console and never thrown, so logging can't stop a scan or conversion.
        /// </summary>
        public static void AppendLog(string Log)
        {
            //Create Log File
            try
            {
                // CreateDirectory does nothing if the folder already exists, so it is safe to call
                // on every log line.
                System.IO.Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + @"\Logs\");
            }
            catch (Exception ex2)
            {
                Console.WriteLine(ex2.Message);
            }

            try
            {
                System.IO.StreamWriter sw = System.IO.File.AppendText(AppDomain.CurrentDomain.BaseDirectory + @"\Logs\" +
                                            System.DateTime.Now.ToString("MMddyyyy") + ".log");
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
        /// Scans the top level of ArchiveScanDir for *.xml manifests. Each /sidecar/Preamble node
        /// whose Expiration is earlier than now and whose Format is WAV adds its Reference to
        /// uploadList. The finally block passes the list's count to ConverttoMP3 even when the scan
        /// itself fails, so anything gathered so far is still converted.
        /// </summary>
        public static void CheckforExpired()
        {
            //Check for items that have expired
            //call the Conversion Service task (converting to MP3)
            try
            {
                AppendLog("GetAllExpirationDates initiated");
                string ScanDir = Properties.Settings.Default.ArchiveScanDir;

                AppendLog(ScanDir);
                System.IO.DirectoryInfo dirEntries = new System.IO.DirectoryInfo(ScanDir);
                // GetFiles with only a pattern searches the top directory, not subfolders.
                foreach (System.IO.FileInfo fileEntry in dirEntries.GetFiles("*.xml"))
                {
                    // A manifest that cannot be read is skipped, and the scan goes on with the next one.
                    try
                    {
                        AppendLog(fileEntry.ToString());

                        //Load and Parse XML document, and thereby gathering criteria.
                        XmlDocument xDoc = new XmlDocument();
                        // Name, not ToString(): Mono's ToString() gives the full path, .NET's the name.
                        xDoc.Load(ScanDir + @"\" + fileEntry.Name);

                        AppendLog(ScanDir + @"\" + fileEntry.Name);
                        foreach (XmlNode xNode in xDoc.SelectNodes(@"/sidecar/Preamble"))
                        {
                            // The indexer gives null for a missing element, so a Preamble without
                            // any of these four elements throws. The per-file catch then skips the
                            // rest of that manifest.
                            string Expiration = xNode["Expiration"].InnerText;
                            string Audiofile = xNode["AudioFileSpec"].InnerText;
                            string Reference = xNode["Reference"].InnerText;
                            string Format = xNode["Format"].InnerText;
                            AppendLog("Reference: " + Reference);
                            AppendLog("Format: " + Format);
                            AppendLog("Expiration: " + Expiration);


                            //Check Thresholds against scan manifest(s)
                            if (Convert.ToDateTime(Expiration) < System.DateTime.Now)
                            {
                                // ToUpper makes the match case-insensitive, so "wav" and "Wav"
                                // also qualify.
                                if (Format.ToUpper() == "WAV" || Format == null)
                                {
                                    AppendLog("[Expiration] < Now and [Format] == 'WAV'");
                                    // Reference later becomes part of a path, so names that
                                    // resolve outside the scan folder are refused here.
                                    if (IsWithinScanDir(ScanDir, Reference))
                                    {
                                        // The list is static and keeps its entries until
                                        // ConverttoMP3 clears it. A reference listed in two
                                        // manifests is added twice.
                                        uploadList.Add(Reference);
                                    }
                                    else
                                    {
                                        AppendLog("Reference outside of scan directory, skipped: " + Reference);
                                    }
                                }
                                else
                                {
                                    AppendLog("[Expiration] !< Now or [Format] == 'MP3'");
                                }
                                //Only write *.WAV files to the upload list.
                            }
                            else
                            {
                                //Assure proper criteria method while trapping for other data
                                AppendLog("[Expiration] !< Now or [Format] == 'MP3'");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        AppendLog(ex.Message);
                    }
                }
                AppendLog("GetAllExpirationDates complete");
                AppendLog("Checksum: " + uploadList.Count);
            }
            catch (Exception ex2)
            {
                AppendLog(ex2.Message);
            }
            finally
            {
                //JAM THE CHECKSUM HERE TO ALLOW FOR APPLICABLE ERROR CODING IF NECESSARY
                ConverttoMP3(uploadList.Count);
            }
        }

        /// <summary>
        /// Checks the count it is given against uploadList, then converts each reference in turn.
        /// Each conversion is awaited before the next one starts. After the loop the list is
        /// emptied, so the next tick starts from a fresh scan.
        /// </summary>
        public static async void ConverttoMP3(int checksum)
        {
            int checksumMatches = 0;
            //VERIFY THAT THE UPLOADLIST AND CHECKSUM STILL MATCH!
            if (checksum == uploadList.Count)
            {
                AppendLog("Checksum[" + checksum + "] == UploadList Count[" + uploadList.Count + "]");
                checksumMatches = 1;
            }
            else
            {
                AppendLog("Checksum[" + checksum + "] does not equal UploadList Count[" + uploadList.Count + "]");
                checksumMatches = 0;
            }

            //--------IF THEY DO MATCH, CONTINUE THE PROCESS--------
            //--------BEGIN UPLOAD PROCESS HERE--------
            if (checksumMatches > 0)
            {
                foreach (string file in uploadList)
                {

                    // Repeats the scan-folder check, because uploadList is public and may hold
                    // names that CheckforExpired did not add.
                    if (!IsWithinScanDir(Properties.Settings.Default.ArchiveScanDir, file))
                    {
                        AppendLog("Reference outside of scan directory, skipped: " + file);
                        continue;
                    }

                    // The reference is a base name without an extension. For example, "rec1" under
                    // ArchiveScanDir gives rec1.WAV in, rec1.MP3 out and rec1.xml as the manifest
                    // to update.
                    string filespecfinished = Properties.Settings.Default.ArchiveScanDir + @"\" + file;
                    AppendLog("Begin conversion processing on: " + filespecfinished);

                    //CallConversionTask
                    AppendLog("Calling the Conversion Service Task");
                    try
                    {
                        // StartNew runs callingCVTservice on the thread pool. Its lambda returns a
                        // Task<string>, so the result is a nested Task<Task<string>>.
                        Task<Task<string>> tasker = Task.Factory.StartNew(() =>
                             callingCVTservice(filespecfinished + @".WAV",
                                       filespecfinished + @".MP3",
                                       "MP3"));

                        //Callback method
                        await tasker.ContinueWith(e =>
                        {
                            // IsCompleted is also true when the call faulted. Reading Result then
                            // throws, which faults this continuation. The await rethrows that into
                            // the catch below, so the manifest and WAV stay untouched.
                            if (e.IsCompleted)
                            {
                                //run the checks here
                                if (tasker?.Result != null)
                                {
                                    Console.WriteLine(tasker.Result);
                                }

                                //MODIFY THE XML FILE - CHANGE THE TYPE
                                XmlDocument xDoc = new XmlDocument();
                                // The manifest is expected next to the audio under the same base
                                // name; Load throws if it is absent.
                                xDoc.Load(filespecfinished + ".xml");

                                foreach (XmlNode xNode in xDoc.SelectNodes(@"/sidecar/Preamble"))
                                {
                                    string oldformat = xNode["Format"].InnerText;
                                    xNode["Format"].InnerText = "MP3";
                                    string newly_formatted = xNode["Format"].InnerText;
                                    AppendLog("[FORMAT] changed from " + oldformat + " to " + newly_formatted);
                                    // Saves after each Preamble node. A manifest with several
                                    // nodes is rewritten once per node.
                                    xDoc.Save(filespecfinished + ".xml");

                                }
                                //Delete WAV if config says so
                                if (Properties.Settings.Default.DeleteAfterConverted)
                                {
                                    //DELETE WAV FILE
                                    System.IO.File.Delete(filespecfinished + ".WAV");
                                    // Checks that the file is really gone after the delete and
                                    // logs which outcome happened.
                                    if (System.IO.File.Exists(filespecfinished + ".WAV") == true)
                                    {
                                        AppendLog("Error Deleting file: " + filespecfinished + ".WAV");
                                    }
                                    else
                                    {
                                        AppendLog("File deleted after conversion: " + filespecfinished + ".WAV");
                                    }
                                }
                                else {
                                    AppendLog("Delete not called due to setting [" + Properties.Settings.Default.DeleteAfterConverted.ToString() + "]");
                                }
                            }
                        });
                    }
                    catch (Exception ex2)
                    {
                        AppendLog("Conversion Service task failed!");
                        AppendLog(ex2.ToString());
                    }


                }
                AppendLog("Uploading Complete, clearing uplist");

                //Clear UploadList
                uploadList.Clear();

                // Confirms the list is empty before the final log lines.
                if (uploadList.Count > 0)
                {
                    AppendLog("Error when clearing uplist");
                }
                else
                {
                    AppendLog("Uplist cleared: " + uploadList.Count);
                    AppendLog("Service Stopping...");
                }
            }
        }

        /// <summary>
        /// Downloads the WSDL from ConversionURI and builds a client from it. It then calls that
        /// client's Convert with the input path, output path and format, and closes the client. The
        /// whole download and in-memory compile is repeated on every call. Any failure is thrown
        /// back to the awaiting caller.
        /// </summary>
        public static Task<string> callingCVTservice(string Filespec_In, string Filespec_Out, string format = "MP3")
        {
            AppendLog("Starting Audio Conversion WCF Service");
            var url = new Uri(Properties.Settings.Default.ConversionURI);
            AppendLog("Called based upon: " + url);
            var mode = MetadataExchangeClientMode.HttpGet;

            var contractName = "IAudioService";
            var methodName = "Convert";
            var Parameters = new object[] { Filespec_In, Filespec_Out, format };

            // MetadataExchangeClient ignores HttpGet mode on Mono, so the WSDL is read with a GET, without
            // the import of the XML Schema namespace itself that Mono's WSDL carries.
            var wsdl = System.Web.Services.Description.ServiceDescription.Read(new System.Net.WebClient().OpenRead(url));
            // The matching imports are copied with ToList before removal, so the Includes
            // collection isn't changed while it is being enumerated.
            foreach (System.Xml.Schema.XmlSchema schema in wsdl.Types.Schemas)
                foreach (var import in schema.Includes.OfType<System.Xml.Schema.XmlSchemaImport>().Where(i => i.Namespace == "http://www.w3.org/2001/XMLSchema").ToList())
                    schema.Includes.Remove(import);
            var metaData = new MetadataSet(new[] { MetadataSection.CreateFromServiceDescription(wsdl) });

            var importer = new WsdlImporter(metaData);
            var contracts = importer.ImportAllContracts();
            var endpoints = importer.ImportAllEndpoints();

            var generator = new ServiceContractGenerator();
            var endpointsForContracts = new Dictionary<string, IEnumerable<ServiceEndpoint>>();
            foreach (var contract in contracts)
            {
                generator.GenerateServiceContractType(contract);
                // Endpoints are grouped by contract name so the IAudioService endpoint can be
                // looked up after compilation. A missing contract of that name makes that later
                // lookup throw.
                endpointsForContracts[contract.Name] = endpoints.Where(se => se.Contract.Name == contract.Name).ToList();
            }

            // generator.Errors holds problems found while turning the imported contracts into
            // code, before any compiling.
            if (generator.Errors.Count != 0)
                throw new Exception("There were errors during code compilation.");

            var opts = new System.CodeDom.Compiler.CodeGeneratorOptions { BracingStyle = "C" };
            var codeDomProvider = System.CodeDom.Compiler.CodeDomProvider.CreateProvider("C#");
            var compilerParameters = new System.CodeDom.Compiler.CompilerParameters(new string[] { "System.dll", "System.ServiceModel.dll", "System.Runtime.Serialization.dll" });
            // The generated client lives only in memory, so each call compiles a new assembly.
            compilerParameters.GenerateInMemory = true;

            var results = codeDomProvider.CompileAssemblyFromDom(compilerParameters, generator.TargetCompileUnit);

            // Errors also lists warnings (mcs warns on the Task types Mono's WSDL describes).
            if (results.Errors.HasErrors)
                throw new Exception("There were errors during generated code compilation");


            // Picks the generated client class, which implements both the service contract and
            // ICommunicationObject. First throws if no such class was produced.
            var channelType = results.CompiledAssembly.GetTypes().First(t => t.IsClass && t.GetInterface(contractName) != null && t.GetInterface(typeof(ICommunicationObject).Name) != null);
            var endpoint = endpointsForContracts[contractName].First();

            //--------Expand the client timeout
            TimeSpan ServiceTimespan = TimeSpan.FromMinutes(1440);
            // 1440 minutes is 24 hours. All four timeouts are raised so that a long conversion is
            // not cut off while the client waits.
            endpoint.Binding.CloseTimeout = ServiceTimespan;
            endpoint.Binding.SendTimeout = ServiceTimespan;
            endpoint.Binding.OpenTimeout = ServiceTimespan;
            endpoint.Binding.ReceiveTimeout = ServiceTimespan;

            //--------CALL TO SERVICE
                object instance = results.CompiledAssembly.CreateInstance(channelType.Name, false, System.Reflection.BindingFlags.CreateInstance, null, new object[] { endpoint.Binding, endpoint.Address }, System.Globalization.CultureInfo.CurrentCulture, null);
                // Invoke blocks until Convert returns. An exception inside the service call comes
                // back wrapped in a TargetInvocationException.
                instance.GetType().GetMethod(methodName).Invoke(instance, Parameters);
                ((ICommunicationObject)instance).Close();
                Console.WriteLine("callingCVTservice == DONE");

            // The work is already done at this point, so an already-completed task is returned.
            return Task.FromResult("DONE");
        }

        /// <summary>
        /// Resolves both paths to full form and accepts the name only if it lies strictly below
        /// baseDir. For example, with base C:\A the root is C:\A\. The name "x" gives C:\A\x and is
        /// accepted; "..\B\x" gives C:\B\x and is refused. C:\AB\x is refused too, because of the
        /// trailing separator on the root. An empty name resolves to the root itself and fails the
        /// length test. Names that GetFullPath rejects return false.
        /// </summary>
        private static bool IsWithinScanDir(string baseDir, string name)
        {
            try
            {
                string root = System.IO.Path.GetFullPath(baseDir + @"\");
                string full = System.IO.Path.GetFullPath(baseDir + @"\" + name);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase) && full.Length > root.Length;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Handles the timer's Elapsed event on a pool thread and starts another full scan.
        /// </summary>
        private void IntervalTimer_Tick(object sender, EventArgs e)
        {
            AppendLog("OnTick");
            CheckforExpired();
        }
    }
}
