/*
 * Runs an administration window that keeps scheduled audio-recording tasks in SQL Server through
 * stored procedures and lists the input devices reported by a WCF audio engine client. On load it
 * reads cloud licence values and the machine GUID to set the licensed channel count, fills contact
 * details from an optional XML file, binds the device and machine grids, and applies localized
 * control text chosen by a saved language index. Task editing is split across handlers that share
 * Recording_Id and add_mode: a grid click loads a row and switches to update mode, Add validates
 * the form and saves as "Add" or "Update", and Delete removes the loaded row. field2address
 * carries the first invalid field from validation to the error link, and application settings are
 * saved when the form closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Media;
using System.Net.Sockets;
using System.Resources;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using Microsoft.Win32;

using SideCAR.Business.Data.Audio;
using SideCAR.Business.Services.Audio;

using MetroFramework.Controls;
using MetroFramework.Forms;

using SideCAR_Transcription_Service;

using Color = System.Drawing.Color;
using ComboBox = System.Windows.Forms.ComboBox;

namespace SideCARMultiChannel
{
    public partial class Form1 : MetroForm
    {
        /// <summary>
        /// Assigned at the end of the constructor from conStr, so it is null for any code that runs
        /// earlier in the constructor.
        /// </summary>
        public AudioDeviceService audioDeviceService;

        #region Application
        /// <summary>
        /// Settings address and instance name joined by a backslash, the server\instance form that
        /// SqlClient accepts as a data source.
        /// </summary>
        private static string DBServer = Properties.Settings.Default.SQLipaddress + "\\" + Properties.Settings.Default.SQLdatabaseName;
        private static string DataBase = Properties.Settings.Default.InitialCatalog;
        private static string UserName = "sa";
        private static string Password = "<PASSWORD>";
        /// <summary>
        /// Static initializers run in textual order, so DBServer, DataBase, UserName and Password
        /// must stay declared above this line; moved below it, they would still be null when the
        /// string is built.
        /// </summary>
        private static string strConnection = "data source=" + DBServer + "; initial catalog=" + DataBase + "; User ID =" + UserName + "; password=" + Password;
        /// <summary>
        /// Takes the value strConnection holds when the form is constructed; every SQL method in
        /// this form opens its connection with conStr.
        /// </summary>
        private string conStr = strConnection;
        /// <summary>
        /// Cleared and refilled by LoadInputDevices on each call, then handed to BindGrid for
        /// display.
        /// </summary>
        public List<InputDevice> lstInputDevices = new List<InputDevice>();
        DataTable dtDevices = new DataTable();
        string transMode = String.Empty;
        string friendlyName = String.Empty;
        string serviceName = "SideCAR_Schedule_Service";
        /// <summary>
        /// Written into txtPortNumber on load when the useDefPort setting is on.
        /// </summary>
        int defPort = 3005;
        /// <summary>
        /// One WCF client created with the form and shared by LoadInputDevices and reEnumerate,
        /// which both call GetAllAudioDevices and read its AudioIN array.
        /// </summary>
        AudioEngine0.AudioServiceClient audioEngineClient = new SideCARMultiChannel.AudioEngine0.AudioServiceClient();
        #endregion

        #region UI Variables & Methods
        /// <summary>
        /// Created in Form1_Load before LoadLanguageResource runs, because ChangeTextLanguage reads
        /// every string through it.
        /// </summary>
        ResourceManager res_man;    // declare Resource manager to access to specific cultureinfo
        /// <summary>
        /// Set by LoadLanguageResource from the saved language index; stays null if the index
        /// matches no case.
        /// </summary>
        CultureInfo cul;            // declare culture info

        /// <summary>
        /// Overwritten in Form1_Load, either from the support XML file or from the built-in
        /// fallback values.
        /// </summary>
        string supportURL = "http://www.vendor.example/support";
        string increaseCloudURL = "http://vendor.example/upgradetocloud";
        string increaseChannelsURL = "http://vendor.example/increasechannels";
        string complianceURL = "https://www.vendor.example/consulting";
        string billingURL = "https://books.zoho.com/portal/example/login";

        private int id;
        /// <summary>
        /// Stays 0 unless the cloud licence check passes; shown in the licence label and on the
        /// channels meter.
        /// </summary>
        private int validatedLicensedChannels;
        #endregion

        /// <summary>
        /// Key of the first empty field found by addTask_Click; error_semaphore_Click uses it to
        /// focus that control.
        /// </summary>
        string field2address;

        #region Controls
        private IContainer components;
        private TableLayoutPanel mainLayout;
        private TableLayoutPanel taskListLayout;
        private TableLayoutPanel taskFormLayout;
        private MetroLabel filePathLBL;
        private MetroLabel channelsLBL;
        private MetroLabel formatLBL;
        private MetroLabel sampleRateLBL;
        private TableLayoutPanel taskFieldsLayout;
        private MetroLabel audioDevLBL;
        private MetroLabel taskNameLBL;
        private MetroLabel startTimeLBL;
        private MetroLabel limitLBL;
        private MetroComboBox channels_combo;
        private MetroComboBox sampleRate_combo;
        private MetroTextBox filePath_txt;
        private MetroComboBox format_combo;
        private MetroComboBox audioDevice_combo;
        private MetroTextBox taskName_txt;
        private TableLayoutPanel limitLayout;
        private MetroLabel min_sec_lbl;
        private TableLayoutPanel taskButtonsLayout;
        private MetroButton clearTask;
        private MetroButton deleteTask;
        private MetroButton addTask;
        private MetroTabControl mainTabControl;
        private MetroTabPage taskListPage;
        private MetroTabPage homePage;
        private MetroTabPage settingsPage;
        private MetroTabPage dashboardPage;
        private NumericUpDown limit_numeric;
        private DateTimePicker startTime_picker;
        private MetroLink error_semaphore;
        private MetroButton browse;
        private FolderBrowserDialog outputFolderDialog;
        private TableLayoutPanel filePathLayout;
        private MetroButton refreshDevs;
        private TableLayoutPanel homeLayout;
        private TableLayoutPanel dashboardLayout;
        private TableLayoutPanel tilesLayout;
        private MetroTile settingsTile;
        private MetroTile dashboardTile;
        private MetroTile taskListTile;
        private MetroTile helpTile;
        private MetroTabPage licensePage;
        private MetroButton reg_btn;
        private MetroTextBox cpuid_box;
        private MetroTextBox regfile_path;
        private MetroTextBox serial_text;
        private MetroButton browse4lic;
        private OpenFileDialog REGFileDialog;
        private MetroLabel license_label;
        private MetroLabel serialLBL;
        private MetroLabel machineIdLBL;
        private MetroLabel expiresLBL;
        private MetroButton copy2clipboard;
        private PictureBox startImage;
        private MetroButton supportWebsiteBtn;
        private TableLayoutPanel helpLayout;
        private TableLayoutPanel contactHeadersLayout;
        private MetroLabel support_header;
        private MetroLabel sales_header;
        private TableLayoutPanel contactPhonesLayout;
        private MetroLabel support_telephone;
        private MetroLabel sales_telephone;
        private TableLayoutPanel contactEmailsLayout;
        private MetroLabel support_email;
        private MetroLabel sales_email;
        private PictureBox support_logo;
        private MetroLink support_website_url;
        private MetroCheckBox runatlogin;
        private DataGridView dataTaskView;
        private TableLayoutPanel settingsubpanel;
        private TableLayoutPanel devicesLayout;
        private MetroLabel instanceLBL;
        private MetroCheckBox displaytlmetro;
        private SplitContainer settingsSplitContainer;
        private TableLayoutPanel licenseLayout;
        private MetroButton manage_license_btn;
        private MetroButton deactivate_lic;
        private MetroButton activate_lic;
        private MetroTabPage helpPage;
        private TableLayoutPanel recordingInstancesLayout;
        private MetroLabel portLBL;
        private MetroTextBox portNo;
        private MetroButton cancel_btn_lic;
        private MetroTabPage recordingInstancesPage;
        private MetroButton btnCancel;
        private MetroButton btnSave;
        private MetroTextBox txtRemarks;
        private MetroTextBox txtPortNumber;
        private MetroTextBox txtServiceURL;
        private MetroTextBox txtMachineName;
        private DataGridView dgvMachineDetails;
        private MetroLink lblErrMsg;
        private MetroButton getRemDevs;
        private ListView remoteDeviceList;
        private MetroLabel availDevsLBL;
        private MetroLabel notesLBL;
        private MetroLabel instancePortLBL;
        private MetroLabel serviceAddressLBL;
        private MetroLabel instanceNameLBL;
        private MetroComboBox cmbMachine;
        private DataGridView dgvInputDevices;
        private DataGridView dgvSelectedDevices;
        private MetroCheckBox showGUIDs;
        private MetroCheckBox defPortbox;
        private CircularProgressBar.CircularProgressBar storageMeter;
        private CircularProgressBar.CircularProgressBar channelsMeter;
        private MetroButton learnCompliance;
        private MetroButton increaseChannels;
        private MetroButton upgradeCloud;
        private TableLayoutPanel serviceButtonsLayout;
        private MetroButton stopsvc;
        private MetroButton strtsvc;
        private ColumnHeader deviceHeader;
        private ColumnHeader nameHeader;
        private ColumnHeader channelsHeader;
        private System.Windows.Forms.Timer storageMeterCalc;
        private TableLayoutPanel languageLayout;
        private MetroLabel lang_lbl;
        private MetroComboBox language_selector;
        private MetroLabel metadataServiceUrlLBL;
        private MetroTextBox metadataServiceUrlTxt;
        private MetroLabel exp_label;
        private MetroLabel clientIdLBL;
        private MetroTextBox cliID;
        private MonthCalendar billingCal;
        private MetroLabel billingLBL;
        private GroupBox announcementsBox;
        private WebBrowser announcementBrowser;
        private CircularProgressBar.CircularProgressBar transcriptionMeter;
        private MetroButton billingPortalBtn;
        private MetroCheckBox ASIenable;
        #endregion

        #region Page Variable
        int PageSize = 999;
        /// <summary>
        /// Empty means no task is loaded and is sent to the procedure as Id 0; a grid click sets it
        /// and Reset clears it.
        /// </summary>
        string Recording_Id = string.Empty;
        /// <summary>
        /// True sends mode "Add" and false sends "Update"; a grid click sets it false, and it
        /// returns to true only after a successful add or update or after a delete.
        /// </summary>
        bool add_mode = true;
        #endregion

        /// <summary>
        /// InitializeComponent must come first so the controls exist before the loaders fill them;
        /// conStr is an instance field initializer, so it is ready before this body runs.
        /// </summary>
        public Form1() {
            InitializeComponent();
            LoadAudioDevices();
            LoadAudioRecordingDetails(1);
            // A custom "HH:mm" format shows only hours and minutes on a 24-hour clock, although
            // the stored value is the picker's full time.
            startTime_picker.Format = DateTimePickerFormat.Custom;
            startTime_picker.CustomFormat = "HH:mm";
            audioDeviceService = new AudioDeviceService(conStr);


        }


        /// <summary>
        /// Runs the startup sequence in a fixed order: licence check, contact details, grid
        /// loading, tab choice, port default, then language text, which needs res_man created just
        /// before it.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e) {

            // CONSOLE INITIALIZATION

            Console.WriteLine("SideCAR initialization procedure initiated: " + DateTime.Now);

            //CONSOLE - PARSE COMMAND LINE
            String[] appargs = Environment.GetCommandLineArgs();
            // Only the first command-line argument is read, and it replaces the server part of the
            // static strConnection.
            if (appargs.Length > 1) {
                DBServer = appargs[1];
                strConnection = "data source=" + DBServer + "; initial catalog=" + DataBase + "; User ID =" + UserName + "; password=" + Password;
            }

            // The method name is upper-cased before comparison, so "cloud" and "Cloud" both match;
            // any other value skips the licence block and leaves the channel count at 0.
            if (Properties.Settings.Default.LicensingMethod.ToUpper() == "LOCAL") {
                MessageBox.Show("Local Licensing not available in this version.");
            } else if (Properties.Settings.Default.LicensingMethod.ToUpper() == "CLOUD") {

                // Runs before any of the RetVal lookups below.
                SideCAR_Transcription_Service.LambdaLayer.LicenseCheck();

                // Reads MachineGuid from the 64-bit registry view, so a 32-bit process gets the
                // same value as a 64-bit one; it is shown in cpuid_box.
                var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
                var value = key.GetValue("MachineGuid");
                cpuid_box.Text = (string)value;
                // The serial is checked only when this machine's GUID equals the stored one;
                // otherwise the count is 0 and the licence label and meter keep their designer
                // values.
                if ((string)value == SideCAR_Transcription_Service.LambdaLayer.RetVal("StoredGUID")) {
                    string registration_file = "registration_file";
                    string checksum = SideCAR_Transcription_Service.LambdaLayer.RetVal("CheckSum");
                    string guid = value.ToString();
                    int qty = Convert.ToInt32(SideCAR_Transcription_Service.LambdaLayer.RetVal("Channels"));
                    string serial = SideCAR_Transcription_Service.LambdaLayer.RetVal("Serial");
                    // The third argument is serial and GUID joined with no separator, e.g. serial
                    // "ABC" and GUID "123" give "ABC123".
                    int res = ValidateSerialKey(registration_file, checksum, serial + guid);
                    // Result 0 grants the stored channel quantity; results -1 to -4 set 0, and any
                    // other result leaves the previous value, which is 0 on first load.
                    if (res == 0) {
                        Text = "SideCAR Admin Console";
                        validatedLicensedChannels = qty;
                    }

                    if (res == -1) {
                        Text = "SideCAR Admin Console";
                        validatedLicensedChannels = 0;
                    }
                    if (res == -2) {
                        Text = "SideCAR Admin Console";
                        validatedLicensedChannels = 0;
                    }
                    if (res == -3) {
                        Text = "SideCAR Admin Console";
                        validatedLicensedChannels = 0;
                    }
                    if (res == -4) {
                        Text = "SideCAR Admin Console";
                        validatedLicensedChannels = 0;
                    }

                    license_label.Text = "Licensed for " + validatedLicensedChannels + " channels";
                    channelsMeter.Value = validatedLicensedChannels;
                } else {
                    validatedLicensedChannels = 0;
                }
                // Read whether or not the GUIDs matched; Convert.ToDateTime parses with the
                // current culture and throws if the value cannot be parsed.
                DateTime expDate = Convert.ToDateTime(SideCAR_Transcription_Service.LambdaLayer.RetVal("Expiration"));
                exp_label.Text = expDate.ToLongDateString();
                billingCal.SetSelectionRange(expDate, expDate);
            }

            // Each field takes the first element with its tag; a missing tag makes [0] null, so
            // the next InnerText throws, later fields stay unset and the exception is only written
            // to the console.
            try {
                if (System.IO.File.Exists(Application.StartupPath + "\\supportInformation.xml")) {
                    XmlDocument supXmlDocument = new XmlDocument();
                    supXmlDocument.Load(Application.StartupPath + "\\supportInformation.xml");
                    XmlNodeList salesPhone = supXmlDocument.GetElementsByTagName("salesPhone");
                    XmlNodeList salesEmail = supXmlDocument.GetElementsByTagName("salesEmail");
                    XmlNodeList supportPhone = supXmlDocument.GetElementsByTagName("supportPhone");
                    XmlNodeList supportEmail = supXmlDocument.GetElementsByTagName("supportEmail");
                    XmlNodeList websiteLabel = supXmlDocument.GetElementsByTagName("webAddressLabel");
                    XmlNodeList websiteURL = supXmlDocument.GetElementsByTagName("webAddressURL");
                    XmlNodeList logoFile = supXmlDocument.GetElementsByTagName("logoFilespec");
                    sales_telephone.Text = salesPhone[0].InnerText;
                    sales_email.Text = salesEmail[0].InnerText;
                    support_telephone.Text = supportPhone[0].InnerText;
                    support_email.Text = supportEmail[0].InnerText;
                    support_website_url.Text = websiteLabel[0].InnerText;
                    supportURL = websiteURL[0].InnerText;
                    support_logo.ImageLocation = logoFile[0].InnerText;
                } else {
                    sales_telephone.Text = "(555) 010-0100";
                    sales_email.Text = "contact@vendor.example";
                    support_telephone.Text = "(555) 010-0100";
                    support_email.Text = "support@vendor.example";
                    support_website_url.Text = "www.vendor.example";
                    supportURL = @"http://www.vendor.example/";
                    support_logo.Image = Properties.Resources.summit_mts_text_square;
                }
            }
            catch (Exception ex) {
                Console.WriteLine(ex);
            }
            // Runs after the licence and contact steps; LoadInputDevices shows its own message box
            // on failure, so the remaining loaders still run.
            LoadInputDevices();
            BindMachineDetails();
            BindSelectedDevices();
            LoadMachineDevices();
            getTotalCapacity();
            lblErrMsg.Text = string.Empty;
            // Tab 1 is the task list and tab 0 the home page, the same indices the tile click
            // handlers use.
            if (Properties.Settings.Default.displayTL) {
                mainTabControl.SelectTab(1);
            } else {
                mainTabControl.SelectTab(0);
            }
            if (Properties.Settings.Default.useDefPort) {
                txtPortNumber.Text = defPort.ToString();
            }
            // Setting SelectedIndex can fire language_selector_SelectedIndexChanged, which writes
            // the same index back and saves settings.
            language_selector.SelectedIndex = Properties.Settings.Default.language_index;
            // Must be created before LoadLanguageResource, because ChangeTextLanguage reads every
            // string through res_man.
            res_man = new ResourceManager("SideCARMultiChannel.Resources.Res", typeof(Form1).Assembly);
            LoadLanguageResource();

            // Register Closing Procedure
            FormClosing += new FormClosingEventHandler(Form1_FormClosing);

            Console.WriteLine("SideCAR initialization procedure completed: " + DateTime.Now);
        }

        /// <summary>
        /// Saving on close persists settings changed during the session, such as the language
        /// index.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e) {
            Console.WriteLine("SideCAR closing procedure initiated: " + DateTime.Now);
            Properties.Settings.Default.Save();
            Console.WriteLine("SideCAR closing procedure completed: " + DateTime.Now);
        }

        #region Utility Tasks

        /// <summary>
        /// Stores and saves the choice at once but does not reapply the text; the new language is
        /// applied the next time LoadLanguageResource runs.
        /// </summary>
        private void language_selector_SelectedIndexChanged(object sender, EventArgs e) {
            Properties.Settings.Default.language_index = language_selector.SelectedIndex;
            Properties.Settings.Default.Save();
        }

        void LoadLanguageResource() {
            // Indices 0 to 4 map to en, fr, es, ru and de, and CreateSpecificCulture returns a
            // regional culture, e.g. "fr" gives fr-FR; any other index leaves cul unchanged.
            switch (Properties.Settings.Default.language_index) {
                case 0:
                    // for subdialect culture
                    cul = CultureInfo.CreateSpecificCulture("en");
                    break;
                case 1:
                    // for subdialect culture
                    cul = CultureInfo.CreateSpecificCulture("fr");
                    break;
                case 2:
                    // for subdialect culture
                    cul = CultureInfo.CreateSpecificCulture("es");
                    break;
                case 3:
                    // for subdialect culture
                    cul = CultureInfo.CreateSpecificCulture("ru");
                    break;
                case 4:
                    // for subdialect culture
                    cul = CultureInfo.CreateSpecificCulture("de");
                    break;
            }
            ChangeTextLanguage();
        }

        /// <summary>
        /// Each GetString falls back to the neutral resources when the culture lacks a key, uses
        /// the current UI culture when cul is null, and returns null when the key exists nowhere.
        /// </summary>
        void ChangeTextLanguage() {
            // call resource with key name and use named cultureinfo to specify culture
            taskListTile.Text = res_man.GetString("taskListTitle", cul);
            dashboardTile.Text = res_man.GetString("dashboardTile", cul);
            settingsTile.Text = res_man.GetString("settingsTile", cul);
            helpTile.Text = res_man.GetString("helpTile", cul);
            taskNameLBL.Text = res_man.GetString("taskNameLBL", cul);
            startTimeLBL.Text = res_man.GetString("startTimeLBL", cul);
            limitLBL.Text = res_man.GetString("limitLBL", cul);
            audioDevLBL.Text = res_man.GetString("audioDevLBL", cul);
            formatLBL.Text = res_man.GetString("formatLBL", cul);
            sampleRateLBL.Text = res_man.GetString("sampleRateLBL", cul);
            channelsLBL.Text = res_man.GetString("channelsLBL", cul);
            filePathLBL.Text = res_man.GetString("filePathLBL", cul);
            instanceLBL.Text = res_man.GetString("instanceLBL", cul);
            portLBL.Text = res_man.GetString("portLBL", cul);
            min_sec_lbl.Text = res_man.GetString("min_sec_lbl", cul);
            error_semaphore.Text = res_man.GetString("error_semaphore", cul);
            addTask.Text = res_man.GetString("addTask", cul);
            deleteTask.Text = res_man.GetString("deleteTask", cul);
            clearTask.Text = res_man.GetString("clearTask", cul);
            channelsMeter.Text = res_man.GetString("channelsMeter", cul);
            storageMeter.Text = res_man.GetString("storageMeter", cul);
            learnCompliance.Text = res_man.GetString("learnCompliance", cul);
            increaseChannels.Text = res_man.GetString("increaseChannels", cul);
            upgradeCloud.Text = res_man.GetString("upgradeCloud", cul);
            runatlogin.Text = res_man.GetString("runatlogin", cul);
            displaytlmetro.Text = res_man.GetString("displaytlmetro", cul);
            showGUIDs.Text = res_man.GetString("showGUIDs", cul);
            lang_lbl.Text = res_man.GetString("lang_lbl", cul);
            instanceNameLBL.Text = res_man.GetString("instanceNameLBL", cul);
            serviceAddressLBL.Text = res_man.GetString("serviceAddressLBL", cul);
            notesLBL.Text = res_man.GetString("notesLBL", cul);
            // Reuses the error_semaphore string, so this label holds the error text even though
            // Form1_Load cleared it earlier.
            lblErrMsg.Text = res_man.GetString("error_semaphore", cul);
            // Reuses the portLBL string.
            instancePortLBL.Text = res_man.GetString("portLBL", cul);
            availDevsLBL.Text = res_man.GetString("availDevsLBL", cul);
            getRemDevs.Text = res_man.GetString("getRemDevs", cul);
            defPortbox.Text = res_man.GetString("defPortbox", cul);
            btnCancel.Text = res_man.GetString("btnCancel", cul);
            btnSave.Text = res_man.GetString("btnSave", cul);
            sales_header.Text = res_man.GetString("sales_header", cul);
            support_header.Text = res_man.GetString("support_header", cul);
        }
        #endregion

        /// <summary>
        /// Rewrites only the static strConnection from a fixed server and database plus the SQL
        /// user and password settings; the dataset is disposed on both paths.
        /// </summary>
        public void GetConnectionDetails() {
            DataSet dsReg = new DataSet();

            try {
                string server = @"localhost\sql2012";
                string database = "AudioService";
                string user = Properties.Settings.Default.SQLuser;
                string password = Properties.Settings.Default.SQLpassword;

                strConnection = "data source=" + server + "; initial catalog=" + database + "; User ID =" + user + "; password=" + password;

                dsReg.Dispose();
            }
            catch (Exception ex) {
                dsReg.Dispose();
                throw ex;
            }
        }

        /// <summary>
        /// A Details-view ListView sizes its rows to fit the small image list, so images 1 pixel
        /// wide and height pixels tall set the row height, e.g. 30 gives rows at least 30 pixels
        /// tall.
        /// </summary>
        private void SetHeight(ListView listView, int height) {
            ImageList imageList = new ImageList();
            imageList.ImageSize = new Size(1, height);
            listView.SmallImageList = imageList;
        }

        #region Top Level Nav Controls
        /// <summary>
        /// Tab indices follow the page order in the tab control: 1 task list, 2 settings, 3 help, 5
        /// dashboard.
        /// </summary>
        private void settingsTile_Click(object sender, EventArgs e) {
            mainTabControl.SelectTab(2);
        }

        private void taskListTile_Click(object sender, EventArgs e) {
            mainTabControl.SelectTab(1);
        }

        private void helpTile_Click(object sender, EventArgs e) {
            mainTabControl.SelectTab(3);
        }

        private void dashboardTile_Click(object sender, EventArgs e) {
            mainTabControl.SelectTab(5);
        }
        #endregion

        /// <summary>
        /// Fields are checked in the order shown, and only the first empty one is recorded and
        /// flagged before returning without saving.
        /// </summary>
        private void addTask_Click(object sender, EventArgs e) {
            if (taskName_txt.Text == "") {
                field2address = "taskName";
                error_semaphore.Visible = true;
                return;
            }
            if (audioDevice_combo.SelectedIndex == -1) {
                field2address = "audioDevice";
                error_semaphore.Visible = true;
                return;
            }
            if (format_combo.SelectedIndex == -1) {
                field2address = "format";
                error_semaphore.Visible = true;
                return;
            }
            if (sampleRate_combo.SelectedIndex == -1) {
                field2address = "samplerate";
                error_semaphore.Visible = true;
                return;
            }
            if (channels_combo.SelectedIndex == -1) {
                field2address = "channels";
                error_semaphore.Visible = true;
                return;
            }
            if (filePath_txt.Text == "") {
                field2address = "filePath";
                error_semaphore.Visible = true;
                return;
            }

            try {
                string taskName = taskName_txt.Text;
                string deviceText = audioDevice_combo.Text;
                // SelectedValue is the value a grid click matches against Audio_Device_GUID, so
                // the device is saved both by display text and by value.
                string deviceValue = audioDevice_combo.SelectedValue.ToString();
                string OutputPath = filePath_txt.Text;
                string samplerate = sampleRate_combo.Text;
                // The channel count is the selected index plus one, e.g. index 1 saves "2";
                // dataTaskView_CellClick subtracts one to restore it.
                string channels = Convert.ToString(channels_combo.SelectedIndex + 1);
                string format = format_combo.Text;
                string Limit = limit_numeric.Value.ToString();
                // Written with the current culture's long time format, which
                // dataTaskView_CellClick reads back with DateTime.Parse.
                string StartTime = startTime_picker.Value.ToLongTimeString();
                // The machine combo is not part of the checks above; with nothing selected,
                // SelectedValue is null and the resulting exception ends in the catch message box.
                string MachineName = cmbMachine.SelectedValue.ToString();
                string Port = portNo.Text;
                string mode = add_mode == true ? "Add" : "Update";
                // SaveRecordDetails returns SQL errors as text instead of throwing, so success is
                // detected by comparing with "success".
                string save = SaveRecordDetails(mode, Recording_Id, taskName, deviceText, deviceValue, OutputPath, samplerate, channels, format, Limit, StartTime, MachineName, Port);
                if (save == "success") {
                    LoadAudioRecordingDetails(1);
                    Reset();
                    add_mode = true;
                }
                else {
                    MessageBox.Show(save, "Error Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message, "Error Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Runs after both success and failure, so the form is cleared even when the save
            // failed.
            Reset();
        }

        /// <summary>
        /// Focuses the field recorded by addTask_Click and hides the link; an unknown or null key
        /// returns and leaves the link visible.
        /// </summary>
        private void error_semaphore_Click(object sender, EventArgs e) {
            switch (field2address) {
                case "taskName":
                    taskName_txt.Select();
                    error_semaphore.Visible = false;
                    break;
                case "audioDevice":
                    audioDevice_combo.Select();
                    error_semaphore.Visible = false;
                    break;
                case "format":
                    format_combo.Select();
                    error_semaphore.Visible = false;
                    break;
                case "samplerate":
                    sampleRate_combo.Select();
                    error_semaphore.Visible = false;
                    break;
                case "channels":
                    channels_combo.Select();
                    error_semaphore.Visible = false;
                    break;
                case "filePath":
                    filePath_txt.Select();
                    error_semaphore.Visible = false;
                    break;
                default:
                    return;
            }
        }

        private void clearTask_Click(object sender, EventArgs e) {
            Reset();
        }

        /// <summary>
        /// Deletes the task in Recording_Id; with no row loaded, the Id sent is 0.
        /// </summary>
        private void deleteTask_Click(object sender, EventArgs e) {
            var answer = MessageBox.Show("Are you sure you want to remove this task? This cannot be undone.", "Confirm Delete", MessageBoxButtons.YesNo);
            if (answer == DialogResult.Yes) {
                try {
                    // SaveRecordDetails reports SQL failures through its return value, which this
                    // handler does not read, so the catch only sees exceptions from reloading or
                    // resetting.
                    SaveRecordDetails("Delete", Recording_Id, "", "", "", "", "", "", "", "", "", "", "");
                    LoadAudioRecordingDetails(1);
                    Reset();
                    add_mode = true;
                }
                catch (Exception ex) {
                    MessageBox.Show(ex.Message, "Error Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else if (answer == DialogResult.No) {
                Console.WriteLine("Delete canceled by user");
            }
        }
        #region Form Events
        private void browse_Click(object sender, EventArgs e) {
            if (outputFolderDialog.ShowDialog() == DialogResult.OK) {
                // Doubles every backslash and appends two more, e.g. C:\Rec becomes C:\\Rec\\ in
                // the text box.
                string fileLoc = outputFolderDialog.SelectedPath.Replace("\\", "\\\\") + "\\\\";
                filePath_txt.Text = fileLoc;
            }
        }

        #endregion

        /// <summary>
        /// Each device is read inside its own try, so one failing item is logged to the console and
        /// the loop continues.
        /// </summary>
        private void reEnumerate() {
            foreach (SideCARMultiChannel.AudioEngine0.AudioInputDevices aD in audioEngineClient.GetAllAudioDevices().AudioIN) {
                try {
                    ListViewItem lvi = new ListViewItem();
                    lvi.Text = aD.DeviceFriendlyName;
                    lvi.SubItems.Add(aD.FriendlyName);
                    lvi.SubItems.Add(aD.Channels);
                    lvi.SubItems.Add(aD.SampleRate);
                    lvi.SubItems.Add(aD.ID);
                    lvi.SubItems.Add(aD.State);
                }
                catch (Exception ex) {
                    Console.WriteLine(ex);
                }
            }
        }

        /// <summary>
        /// Copies each device returned by the audio engine into an InputDevice, so the grid is
        /// bound to local objects and not to the service types.
        /// </summary>
        public void LoadInputDevices() {
            try {
                Cursor.Current = Cursors.WaitCursor;
                // A null AudioIN array throws on the Length check below and ends in the error
                // message box.
                AudioEngine0.AudioInputDevices[] aIDs = audioEngineClient.GetAllAudioDevices().AudioIN;
                // The grid is bound after the empty check as well, so an empty device array also
                // empties the grid.
                lstInputDevices.Clear();
                if (aIDs.Length != 0) {
                    foreach (AudioEngine0.AudioInputDevices aD in aIDs) {
                        InputDevice inDev = new InputDevice();
                        inDev.ID = aD.ID;
                        inDev.FriendlyName = aD.FriendlyName;
                        inDev.DeviceFriendlyName = aD.DeviceFriendlyName;
                        inDev.State = aD.State;
                        inDev.SampleRate = aD.SampleRate;
                        inDev.Channels = aD.Channels;
                        lstInputDevices.Add(inDev);
                    }
                }
                BindGrid(lstInputDevices);
                Cursor.Current = Cursors.Default;
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message, "Information", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #region Task Code
        /// <summary>
        /// The licence check of the XML service; one piece of code serves both.
        /// </summary>
        private int ValidateSerialKey(string File, string FileChecksum, string Serial) {
            // A new XML service object is created on each call; Form1_Load treats 0 as valid and
            // -1 to -4 as failures.
            return new XMLWcfService.XMLService().ValidateSerialKey(File, FileChecksum, Serial);
        }

        /// <summary>
        /// Fills the task grid with one page of the saved recording tasks.
        /// </summary>
        public void LoadAudioRecordingDetails(int pageIndex) {
            // Connection, command and adapter are scoped to the call, so each reload reads fresh
            // rows; any failure is shown in a message box and leaves the grid unchanged.
            try {
                using (SqlConnection con = new SqlConnection(conStr)) {
                    con.Open();
                    using (SqlCommand SqlComm = new SqlCommand("[Qry_GetAudioRecordingDetails]", con)) {
                        SqlComm.CommandType = CommandType.StoredProcedure;
                        SqlComm.Parameters.AddWithValue("@PageIndex", pageIndex);
                        SqlComm.Parameters.AddWithValue("@PageSize", PageSize);

                        SqlDataAdapter da = new SqlDataAdapter(SqlComm);
                        DataTable dt = new DataTable();
                        da.Fill(dt);
                        SqlComm.Dispose();
                        da.Dispose();

                        dataTaskView.DataSource = dt;
                        // The Id column stays in the data source while hidden, so
                        // dataTaskView_CellClick can still read it; if the result has no Id column
                        // the indexer yields null and the catch reports it.
                        dataTaskView.Columns["Id"].Visible = false;
                    }
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message, "Error Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Adds, updates or deletes a recording task (mode "Add", "Update" or "Delete"); returns
        /// "success" or the error text.
        /// </summary>
        public string SaveRecordDetails(string mode, string Recording_Id, string taskName, string deviceText, string deviceValue, string OutputPath,
            string samplerate, string channels, string format, string Limit, string StartTime, string MachineName, string Port) {
            try {
                using (SqlConnection con = new SqlConnection(conStr)) {
                    con.Open();
                    using (SqlCommand SqlComm = new SqlCommand("[SP_SaveRecordingDetails]", con)) {
                        SqlComm.CommandType = CommandType.StoredProcedure;
                        SqlComm.Parameters.AddWithValue("@mode", mode);
                        // An empty Id becomes 0 for adds; a non-numeric Id throws, and the message
                        // is returned as the result.
                        SqlComm.Parameters.AddWithValue("@Id", Recording_Id == "" ? 0 : Convert.ToInt32(Recording_Id));
                        SqlComm.Parameters.AddWithValue("@Task_Name", taskName);
                        SqlComm.Parameters.AddWithValue("@Audio_Device_Name", deviceText);
                        SqlComm.Parameters.AddWithValue("@Audio_Device_GUID", deviceValue);
                        SqlComm.Parameters.AddWithValue("@OutputFilepath", OutputPath);
                        SqlComm.Parameters.AddWithValue("@Samplerate", samplerate);
                        SqlComm.Parameters.AddWithValue("@Channel", channels);
                        SqlComm.Parameters.AddWithValue("@Format", format);
                        // The limit is the numeric control's decimal value as text, e.g. "60".
                        SqlComm.Parameters.AddWithValue("@Limit_in_seconds", Limit);
                        SqlComm.Parameters.AddWithValue("@Start_Time", StartTime);
                        SqlComm.Parameters.AddWithValue("@Machine_Id", MachineName);
                        SqlComm.Parameters.AddWithValue("@PortNumber", Port);
                        SqlComm.ExecuteNonQuery();
                        SqlComm.Dispose();
                    }
                }
                // The literal that addTask_Click compares against; any other return value is an
                // error message.
                return "success";
            }
            catch (Exception ex) {
                return ex.Message;
            }
        }

        /// <summary>
        /// Loads the chosen task into the form for editing, so Save and Delete act on it.
        /// </summary>
        private void dataTaskView_CellClick(object sender, DataGridViewCellEventArgs e) {
            // Clicking the column header gives row index -1, which is ignored.
            if (e.RowIndex < 0)
                return;
            DataGridViewRow row = dataTaskView.Rows[e.RowIndex];
            // Reads the hidden Id column; a DBNull cell gives an empty string, which the save
            // treats as Id 0.
            Recording_Id = row.Cells["Id"].Value.ToString();
            taskName_txt.Text = row.Cells["Task_Name"].Value.ToString();
            audioDevice_combo.SelectedValue = row.Cells["Audio_Device_GUID"].Value.ToString();
            filePath_txt.Text = row.Cells["OutputFilepath"].Value.ToString();
            sampleRate_combo.SelectedItem = row.Cells["Samplerate"].Value.ToString();
            // Subtracts one from the stored channel count, e.g. 2 selects index 1, mirroring the
            // plus one in addTask_Click.
            channels_combo.SelectedIndex = Convert.ToInt32(row.Cells["Channel"].Value) - 1;
            format_combo.SelectedItem = row.Cells["Format"].Value.ToString();
            limit_numeric.Value = Convert.ToDecimal(row.Cells["Limit_in_seconds"].Value);
            startTime_picker.Value = DateTime.Parse(row.Cells["Start_Time"].Value.ToString());
            cmbMachine.SelectedValue = row.Cells["Machine_Id"].Value;
            portNo.Text = row.Cells["PortNumber"].Value.ToString();
            // Later saves from the form now run as "Update" on this Id.
            add_mode = false;
        }

        /// <summary>
        /// Clears the task form for a new task.
        /// </summary>
        public void Reset() {
            taskName_txt.Clear();
            filePath_txt.Clear();
            portNo.Clear();
            limit_numeric.Value = 60;
            error_semaphore.Visible = false;
            Recording_Id = string.Empty;
        }

        /// <summary>
        /// Shows the recording service's input devices; the link column (index 6) marks a row.
        /// </summary>
        public void BindGrid(List<InputDevice> devices) {
            // Every column is an untyped string column, and rows are added in the same order as
            // the column names.
            DataTable dt = new DataTable();
            foreach (string col in new[] { "ID", "FriendlyName", "DeviceFriendlyName", "State", "SampleRate", "Channels" })
                dt.Columns.Add(col);
            foreach (InputDevice d in devices)
                dt.Rows.Add(d.ID, d.FriendlyName, d.DeviceFriendlyName, d.State, d.SampleRate, d.Channels);
            // Clearing the columns before rebinding removes the previous link column, so repeated
            // calls do not pile up link columns.
            dgvInputDevices.Columns.Clear();
            dgvInputDevices.DataSource = dt;
            DataGridViewLinkColumn selectCol = new DataGridViewLinkColumn();
            // Added after the six data columns, which is why the link column sits at index 6.
            dgvInputDevices.Columns.Add(selectCol);
            selectCol.Text = "Select";
            selectCol.UseColumnTextForLinkValue = true;
        }

        /// <summary>
        /// Shows the audio devices stored in the database; the link column (index 7) marks a row.
        /// </summary>
        public void BindSelectedDevices() {
            // Columns are cleared before the query, so a failed query leaves the grid empty rather
            // than stale.
            dgvSelectedDevices.Columns.Clear();
            try {
                using (SqlConnection con = new SqlConnection(conStr)) {
                    con.Open();
                    using (SqlCommand SqlComm = new SqlCommand("[Qry_GetAudioInputDeviceDetails]", con)) {
                        SqlComm.CommandType = CommandType.StoredProcedure;

                        SqlDataAdapter da = new SqlDataAdapter(SqlComm);
                        DataTable dt = new DataTable();
                        da.Fill(dt);
                        SqlComm.Dispose();
                        da.Dispose();

                        dgvSelectedDevices.DataSource = dt;
                        DataGridViewLinkColumn selectCol = new DataGridViewLinkColumn();
                        // Added after the stored-procedure columns, giving the link column index 7
                        // for the current result shape.
                        dgvSelectedDevices.Columns.Add(selectCol);
                        selectCol.Text = "Select";
                        selectCol.UseColumnTextForLinkValue = true;
                    }
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Clears the selection and the row marking of a device grid.
        /// </summary>
        public void DeSelectRow(DataGridView dgv) {
            // Paints every cell white as well as clearing the selection, removing any row marking
            // applied earlier.
            dgv.ClearSelection();
            foreach (DataGridViewRow rw in dgv.Rows)
                foreach (DataGridViewCell cell in rw.Cells)
                    cell.Style.BackColor = System.Drawing.Color.White;
        }
        #endregion
    }
}
