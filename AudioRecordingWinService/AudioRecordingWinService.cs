/*
 * Runs as a Windows service that, on a repeating timer, reads pending recording rows from SQL
 * Server, asks a remote WCF service described by WSDL to start each recording, and then launches a
 * separate metadata program for it. The recording timer hands each pass to one BackgroundWorker
 * and stays off until that pass completes, so the worker runs one pass at a time. StartRecording
 * loads the rows through GetQuery. For each row, CallingService builds a client proxy from the
 * service's WSDL at run time, invokes StartRecording on it, and calls CallMetadataApp. A separate
 * four-hour timer runs LicenseCheck, which sets the static SideCAR_licensed flag that gates every
 * pass and updates the tray balloon.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.ServiceProcess;
using System.Reflection;
using System.Configuration;
using System.Threading;

//for soap clients 
using System.CodeDom;
using System.Collections.ObjectModel;
using System.CodeDom.Compiler;

using System.ServiceModel.Description;
using AudioRecordingWinService.Properties;
using System.Threading.Tasks;
using System.Data.SqlClient;
using System.Diagnostics;
using AudioRecordingWinService.Code;
using System.IO;
using System.Globalization;

using System.Windows.Forms;

using System.ServiceModel;
using System.ServiceModel.Channels;

using Microsoft.Win32;
using GUIDgetter;

namespace AudioRecordingWinService
{
	public partial class AudioRecordingWinService : ServiceBase
    {
		/// <summary>
		/// Fires every ServiceSleepTime minutes from appSettings; for example, 5 gives 5 × 60 ×
		/// 1000 = 300000 ms. Its Elapsed handler disables it and the worker's completion re-enables
		/// it, so the gap is measured from the end of one pass to the start of the next.
		/// </summary>
		public static System.Timers.Timer recordingTimer;
		/// <summary>
		/// The single worker that runs each timer pass; its handlers are attached in OnStart.
		/// </summary>
		private static BackgroundWorker worker = new BackgroundWorker();

        /// <summary>
        /// Each Tick runs LicenseCheck, which is what updates SideCAR_licensed.
        /// </summary>
        private System.Windows.Forms.Timer LicensingTimer;

        /// <summary>
        /// Static so Main can hand this array to ServiceBase.Run, which blocks for the life of the
        /// service.
        /// </summary>
        public static ServiceBase[] ServicesToRun;

        /// <summary>
        /// Server name in server\instance form, joined from two settings; with the defaults it is
        /// localhost\sql2012.
        /// </summary>
        private static string DBServer = Settings.Default.SQLipaddress + "\\" + Settings.Default.SQLdatabaseName;
      
        private static string DataBase = Settings.Default.InitialCatalog;
        private static string UserName = "sa";
        private static string Password = "<PASSWORD>";

        /// <summary>
        /// GetQuery opens its connections from the AudioServiceDevCon entry in the config file, not
        /// from this string.
        /// </summary>
        private static string strConnection = "data source=" + DBServer + "; initial catalog=" +
                       DataBase + "; User ID =" + UserName + "; password=" + Password;

        private string conStr = strConnection;



        /// <summary>
        /// StartRecording runs only while this is true, and LicenseCheck sets it to true when the
        /// license is valid or within its grace period.
        /// </summary>
        public static bool SideCAR_licensed = false;
        public static List<string> uploadList = new List<string>();

        /// <summary>
        /// Only builds the components; no recording work starts until the service control manager
        /// calls OnStart.
        /// </summary>
        public AudioRecordingWinService()
        {
            InitializeComponent();
        }

        private static void Main()
        {
            AudioRecordingWinService.ServicesToRun = new ServiceBase[] { new AudioRecordingWinService() };
            ServiceBase.Run(AudioRecordingWinService.ServicesToRun);
        }

        /// <summary>
        /// Creates the licensing timer enabled with a 14400000 ms interval, and the tray icon
        /// visible with a warning balloon icon, both owned by the components container.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AudioRecordingWinService));
            this.LicensingTimer = new System.Windows.Forms.Timer(this.components);
            this.licenseNotifier = new System.Windows.Forms.NotifyIcon(this.components);

            this.LicensingTimer.Enabled = true;
            this.LicensingTimer.Interval = 14400000; // 4 hours
            this.LicensingTimer.Tick += new EventHandler(LicensingTimer_Tick);

            this.licenseNotifier.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Warning;
            this.licenseNotifier.Icon = ((System.Drawing.Icon)(resources.GetObject("licenseNotifier.Icon")));
            this.licenseNotifier.Text = "License";
            this.licenseNotifier.Visible = true;

            this.ServiceName = "AudioRecordingWindowsService";
        }

        /// <summary>
        /// Until LicenseCheck has run and set SideCAR_licensed, the first pass started here only
        /// logs the unlicensed message.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            try
            {
                AppendLog("AudioRecordingWinService started");

                recordingTimer = new System.Timers.Timer();
                recordingTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.recordingTimer_Elapsed);
                // ServiceSleepTime is read as minutes. A missing key converts to 0, and the
                // Interval setter rejects a zero interval, so the catch logs it and the worker
                // setup and first pass below are skipped.
                recordingTimer.Interval = Convert.ToDouble(ConfigurationManager.AppSettings["ServiceSleepTime"]) * 60 * 1000;
                recordingTimer.Enabled = true;

                worker.DoWork += (new System.ComponentModel.DoWorkEventHandler(backgroundWorker_DoWork));
                worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
                worker.WorkerReportsProgress = true;
                worker.WorkerSupportsCancellation = true;

                // Direct first pass outside the worker; its task is not awaited. When there are
                // rows to handle, StartRecording returns at its first await, so OnStart finishes
                // promptly while the rest of the pass continues on the thread pool.
                StartRecording();
            }
            catch (Exception err)
            {
                AppendLog("Exception in Onstart method : " + err.Message);
            }
        }

        protected override void OnStop()
        {
            try
            {
                AppendLog("AudioRecordingWindowsService stopped");
            }
            catch (Exception err)
            {
                AppendLog("Exception at Service Stop : " + err.Message);
            }
        }
        /// <summary>
        /// Appends one timestamped line to a per-day file under Logs in the service's base
        /// directory, named by month, day and four-digit year. CreateDirectory does nothing if the
        /// folder exists. Failures in either step are written to the console instead of thrown, so
        /// logging does not interrupt callers.
        /// </summary>
        public static void AppendLog(string Log)
        {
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
                StreamWriter log;
                log = File.AppendText(AppDomain.CurrentDomain.BaseDirectory + "\\Logs\\" + DateTime.Now.ToString("MMddyyyy") + ".log");
                log.WriteLine(DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss") + " :: " + Log);
                log.Close();
                log.Dispose();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
		/// <summary>
		/// Disables the timer before starting the worker so no further Elapsed starts another pass;
		/// backgroundWorker_RunWorkerCompleted turns it back on.
		/// </summary>
		private void recordingTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			try
			{
                recordingTimer.Enabled = false;
                // If the worker is still busy, RunWorkerAsync throws InvalidOperationException,
                // and the catch below logs it.
                worker.RunWorkerAsync();
			}
			catch(Exception err){
                AppendLog("Error:" + err.Message);
			}
		}
        /// <summary>
        /// Runs after DoWork returns, including when DoWork caught an error, so the timer resumes
        /// after every pass.
        /// </summary>
        public static void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                recordingTimer.Enabled = true;
            }
            catch (Exception err)
            {
                AppendLog("backgroundWorker1_RunWorkerCompleted Exception:" + err.Message);
            }
        }

        public static void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                AppendLog("backgroundWorker_DoWork Started");
                // Wait blocks the worker thread until every row of the pass has been handled,
                // which keeps the worker busy, and the timer off, for the whole pass.
                StartRecording().Wait();
                AppendLog("backgroundWorker_DoWork Ended");
            }
            catch (Exception err)
            {
                AppendLog("backgroundWorker1_DoWork Exception:" + err.Message);
            }
        }

        /// <summary>
        /// DoWork waits for the returned task, so the worker reports completion only after the last
        /// row. A row whose service call throws is logged, and the later rows still run.
        /// </summary>
        public static async Task StartRecording()
        {
            // When the flag is false nothing is loaded, and the else branch below only logs.
            if (SideCAR_licensed)
            {
                try
                {
                    AppendLog("StartRecording Started");
                    DataSet ds_records = LoadRecodingDetails();
                    // Tables[0] assumes the procedure returns at least one result set; if it
                    // returns none, the IndexOutOfRangeException is caught below and the pass
                    // ends.
                    if (ds_records.Tables[0].Rows.Count > 0)
                    {
                        AppendLog("No of Records Found for Recording : " + ds_records.Tables[0].Rows.Count);

                        Thread[] threads = new Thread[ds_records.Tables[0].Rows.Count];
                        for (int i = 0; i < ds_records.Tables[0].Rows.Count; i++)
                        {
                            var current_row = ds_records.Tables[0].Rows[i];

                            // A new GUID per row is passed both to the remote StartRecording call
                            // and to the metadata program, so both receive the same identifier for
                            // this row.
                            var fileGuid = Guid.NewGuid().ToString();
                            // StartNew runs CallingService on the thread pool; because
                            // CallingService returns an already completed Task<string>, the outer
                            // task carries that inner task as its result.
                            Task<Task<string>> task = Task.Factory.StartNew(() => { return CallingService(current_row, fileGuid); });

                            // Awaiting here before the next iteration means rows are handled one
                            // at a time, in table order, each with its own service call and
                            // metadata launch.
                            await task.ContinueWith(e => 
                            {
                                if (e.IsFaulted)
                                {
                                    // GetBaseException unwraps the AggregateException to what
                                    // CallingService threw, such as a FormatException from a
                                    // non-numeric column.
                                    AppendLog("Exception in StartRecording : " + e.Exception.GetBaseException().Message);
                                }
                                else
                                {
                                    Console.WriteLine(task.Result);
                                }
                            });
                        }
                    }
                    else
                    {
                        AppendLog("No Records Found for Recoding");
                    }
                    AppendLog("StartRecording Ended");

                }
                catch (Exception err)
                {
                    AppendLog("Exception in StartRecording : " + err.Message);
                }
            }
            else if(!SideCAR_licensed)
            {
                AppendLog("Task failed due to unlicensed state: licensed == " + SideCAR_licensed.ToString());
            }
        }

        /// <summary>
        /// Every argument is quoted on the command line, so embedded double quotes are removed
        /// first, and the path's trailing backslashes doubled, to keep each value a single argument.
        /// </summary>
        public static void CallMetadataApp(int port, int limit, string filespec, string taskName, string format, string guid)
        {
            AppendLog("Starting CallMetadataApp...");
            filespec = StripQuotes(filespec);
            // Worked example: a path ending in one backslash, such as C:\rec\, becomes C:\rec\\,
            // so the pair before the closing quote reads as one literal backslash instead of
            // escaping the quote. A path with no trailing backslash is unchanged.
            filespec += new string('\\', filespec.Length - filespec.TrimEnd('\\').Length);
            taskName = StripQuotes(taskName);
            format = StripQuotes(format);
            guid = StripQuotes(guid);
            AppendLog("Args :: \"" + port + "\" \"" + limit + "\" \"" + filespec + "\" \"" + guid + "\" \"" + taskName + "\" \"" + format + "\"");
            // The argument order is port, limit, path, guid, task name, format, which differs from
            // this method's parameter order. Process.Start does not wait for the program to
            // finish, so this method returns while it runs.
            Process.Start(Settings.Default.metadataAppPath.ToString(), "\"" + port + "\" \"" + limit + "\" \"" + filespec + "\" \"" + guid + "\" \"" + taskName + "\" \"" + format + "\"");
            AppendLog("CallMetadataApp called");
        }

        /// <summary>
        /// Null stays null; otherwise every double quote is removed, so a"b becomes ab.
        /// </summary>
        private static string StripQuotes(string value)
        {
            return value == null ? null : value.Replace("\"", "");
        }

        /// <summary>
        /// Builds a WCF client for the row's service at run time and starts one recording with it.
        /// The WSDL is fetched from Service_Url, imported into contracts and endpoints, turned into
        /// C# client code and compiled in memory. The generated IAudioService client is then
        /// created and its StartRecording is invoked by reflection. Each call repeats the whole
        /// download and compilation. It returns a completed task holding the operation's result
        /// text, or "Error" when the generated code fails to compile; other failures throw to the
        /// caller.
        /// </summary>
        public static Task<string> CallingService(DataRow row, string fileGuid)
        {
            var url = new Uri(row["Service_Url"].ToString());

            var mode = MetadataExchangeClientMode.HttpGet;

            var contractName = "IAudioService";
            var method = "StartRecording";
            // The order and types here must match the remote StartRecording operation's
            // parameters, since Invoke passes them by position. A non-numeric Samplerate, Channel
            // or Limit_in_seconds throws FormatException here, before any network call.
            object[] args = new object[] { Convert.ToInt32(row["Samplerate"].ToString()), row["Format"].ToString()
                                            ,Convert.ToInt32(row["Channel"].ToString()),row["OutputFilepath"].ToString()
                                            ,row["Audio_Device_GUID"].ToString(),Convert.ToInt32(row["Limit_in_seconds"].ToString()), fileGuid};

            // MetadataExchangeClient ignores HttpGet mode on Mono, so the WSDL is read with a GET, without
            // the import of the XML Schema namespace itself that Mono's WSDL carries.
            var wsdl = System.Web.Services.Description.ServiceDescription.Read(new System.Net.WebClient().OpenRead(url));
            // ToList copies the matching imports first, because removing from Includes while
            // enumerating it would throw.
            foreach (System.Xml.Schema.XmlSchema schema in wsdl.Types.Schemas)
                foreach (var import in schema.Includes.OfType<System.Xml.Schema.XmlSchemaImport>().Where(i => i.Namespace == "http://www.w3.org/2001/XMLSchema").ToList())
                    schema.Includes.Remove(import);
            var metaDocs = new MetadataSet(new[] { MetadataSection.CreateFromServiceDescription(wsdl) });

            var importer = new WsdlImporter(metaDocs);

            Collection<ContractDescription> contracts = importer.ImportAllContracts();
            ServiceEndpointCollection allEndpoints = importer.ImportAllEndpoints();

            ServiceContractGenerator generator = new ServiceContractGenerator();
            var endpointsForContracts = new Dictionary<string, IEnumerable<ServiceEndpoint>>();

            foreach (var contract in contracts)
            {
                generator.GenerateServiceContractType(contract);
                // Endpoints are grouped by contract name so the endpoint chosen later belongs to
                // the same contract as the client class.
                endpointsForContracts[contract.Name] = allEndpoints.Where(se => se.Contract.Name == contract.Name).ToList();
            }

            // Generator errors are only logged; the code is still compiled, and the compile step
            // below decides whether the row fails.
            if (generator.Errors.Count != 0)
            {
                AppendLog("There were errors during code compilation for Recording Id : " + row["Id"].ToString());
            }

            var ccu = generator.TargetCompileUnit;

            var options = new CodeGeneratorOptions();
            options.BracingStyle = "C";

            CodeDomProvider codeDomProvider = CodeDomProvider.CreateProvider("C#");

            // The in-memory assembly references only these three assemblies, so the generated code
            // can use types from these alone.
            string[] references = { "System.dll", "System.ServiceModel.dll", "System.Runtime.Serialization.dll" };
            var parameters = new System.CodeDom.Compiler.CompilerParameters(references);
            parameters.GenerateInMemory = true;

            var results = codeDomProvider.CompileAssemblyFromDom(parameters, ccu);
            // Errors also lists warnings (mcs warns on the Task types Mono's WSDL describes).
            if (results.Errors.HasErrors)
            {
                AppendLog("There were errors during generated code compilation for Recording Id : " + row["Id"].ToString());
                return Task.FromResult("Error");
            }

            // The client class is the one implementing both the IAudioService contract interface
            // and ICommunicationObject; First throws InvalidOperationException if the compiled
            // assembly has no such class.
            var clientType = results.CompiledAssembly.GetTypes().First(t => t.IsClass && t.GetInterface(contractName) != null && t.GetInterface(typeof(ICommunicationObject).Name) != null);
            // Throws KeyNotFoundException when the WSDL defines no contract named IAudioService,
            // and InvalidOperationException when that contract has no endpoint.
            var selectedEndpoint = endpointsForContracts[contractName].First();

            // Calls the generated client's constructor that takes a Binding and an
            // EndpointAddress, so the proxy talks to the first endpoint found for the contract.
            var proxy = results.CompiledAssembly.CreateInstance(clientType.Name, false, BindingFlags.CreateInstance, null, new object[] { selectedEndpoint.Binding, selectedEndpoint.Address }, CultureInfo.CurrentCulture, null);
            var result = proxy.GetType().GetMethod(method).Invoke(proxy, args);

            // The metadata program is launched only after the remote StartRecording call has
            // returned; PortNumber is converted straight from the column value rather than through
            // its string.
            CallMetadataApp(Convert.ToInt32(row["PortNumber"]), Convert.ToInt32(row["Limit_in_seconds"].ToString()), row["OutputFilepath"].ToString(), 
                            row["Task_Name"].ToString(), row["Format"].ToString(), fileGuid);
            ((ICommunicationObject)proxy).Close();
            return Task.FromResult<string>(result.ToString());

            
        }

        /// <summary>
        /// Runs the Qry_GetRecordingDetails stored procedure through GetQuery. A failure is logged
        /// here and rethrown, so StartRecording logs it a second time and ends the pass.
        /// </summary>
        public static DataSet LoadRecodingDetails()
        {
            try
            {
                return GetQuery.GetDataSet("[Qry_GetRecordingDetails]", CommandType.StoredProcedure);
            }
            catch (Exception Err)
            {
                AppendLog("Exception in LoadRecodingDetails : " + Err.Message);
                throw Err;
            }
        }

        /// <summary>
        /// Each condition calls RetVal again, and every call re-reads the registry and queries the
        /// license database. When RetVal returns its not-licensed message, Convert.ToInt32 throws
        /// FormatException and the catch sets the flag false. Example: with Channels 4 and
        /// Expiration three days ago, the first test fails while Expiration plus seven days is
        /// still ahead, so the grace branch keeps the flag true.
        /// </summary>
        public void LicenseCheck()
        {
            try
            {
                AppendLog("Checking license...");

                if (Convert.ToInt32(CloudLicenseCheck.RetVal("Channels")) > 0 && Convert.ToDateTime(CloudLicenseCheck.RetVal("Expiration")) > DateTime.Now)
                {
                    AppendLog("License valid and current");

                    SideCAR_licensed = true;

                    // This branch only updates the balloon's fields; unlike the other branches, it
                    // does not call ShowBalloonTip.
                    licenseNotifier.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
                    licenseNotifier.BalloonTipTitle = "SideCAR License Manager";
                    licenseNotifier.BalloonTipText = "License valid and current";
                }
                else if (Convert.ToInt32(CloudLicenseCheck.RetVal("Channels")) > 0 && Convert.ToDateTime(CloudLicenseCheck.RetVal("Expiration")).AddDays(7) > DateTime.Now)
                {
                    AppendLog("License valid and but expired: in grace period");
                    AppendLog("Call JalsaNo Sales Department to renew license");

                    SideCAR_licensed = true;

                    licenseNotifier.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Warning;
                    licenseNotifier.BalloonTipTitle = "SideCAR License Warning";
                    licenseNotifier.BalloonTipText = "License valid and but expired: in grace period";
                    // The 10000 is the balloon timeout in milliseconds.
                    licenseNotifier.ShowBalloonTip(10000);
                }
                else if (Convert.ToInt32(CloudLicenseCheck.RetVal("Channels")) > 0 && Convert.ToDateTime(CloudLicenseCheck.RetVal("Expiration")).AddDays(7) < DateTime.Now)
                {
                    // Reached when channels are licensed but Expiration plus seven days has
                    // passed, so the next pass records nothing.
                    AppendLog("License valid and but expired by > 7 days");
                    AppendLog("Call JalsaNo Sales Department to renew license");

                    SideCAR_licensed = false;

                    licenseNotifier.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Warning;
                    licenseNotifier.BalloonTipTitle = "SideCAR License Warning";
                    licenseNotifier.BalloonTipText = "License valid and but expired by > 7 days";
                    licenseNotifier.ShowBalloonTip(10000);
                }
                else if (Convert.ToInt32(CloudLicenseCheck.RetVal("Channels")) == 0)
                {
                    // Only a count of exactly zero lands here; a negative count falls through to
                    // the final branch.
                    AppendLog("License invalid or zero channels licensed");
                    AppendLog("Call JalsaNo Sales Department to acquire license");

                    SideCAR_licensed = false;

                    licenseNotifier.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Warning;
                    licenseNotifier.BalloonTipTitle = "SideCAR License Warning";
                    licenseNotifier.BalloonTipText = "License invalid or zero channels licensed";
                    licenseNotifier.ShowBalloonTip(10000);
                }
                else
                {
                    AppendLog("License invalid: unspecified reason");

                    SideCAR_licensed = false;

                    licenseNotifier.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Warning;
                    licenseNotifier.BalloonTipTitle = "SideCAR License Warning";
                    licenseNotifier.BalloonTipText = "License invalid: unspecified reason";
                    licenseNotifier.ShowBalloonTip(10000);
                }
            }
            catch (Exception err)
            {
                AppendLog(err.Message);
                SideCAR_licensed = false;
            }
        }

        private void LicensingTimer_Tick(object sender, EventArgs e)
        {
            LicenseCheck();
        }

        /// <summary>
        /// Shows an error-level balloon with the given text for up to 10000 ms and logs it; it does
        /// not change SideCAR_licensed.
        /// </summary>
        public void CriticalLicenseFailure(string text)
        {
            AppendLog("Triggering Critical License Failure [" + text + "]");

            licenseNotifier.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Error;
            licenseNotifier.BalloonTipTitle = "SideCAR License Error";
            licenseNotifier.BalloonTipText = text;
            licenseNotifier.ShowBalloonTip(10000);
        }

    }
}
