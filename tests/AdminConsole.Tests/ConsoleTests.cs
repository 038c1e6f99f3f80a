/*
 * Runs the admin console's Form1 under xUnit on a single background STA thread. Ui starts a hidden
 * host form there, sends every form call through host.Invoke, and closes message boxes on a 200 ms
 * timer while recording their texts. DashboardTests cover licensing, support contacts, language
 * and saved settings, and restore the settings with Defaults. DataTests insert rows carrying a
 * per-test tag into the AudioService database through psql and delete them in Dispose. Both
 * classes are in the "console" collection, so they share that one UI thread, the static Messages
 * and Answer, and Form1's static connection string. Tests that need their own client configuration
 * or synchronization context run in a separate AppDomain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SideCARMultiChannel;
using Xunit;

namespace AdminConsole.Tests
{
    /// <summary>
    /// Runs the console's Form1 on one UI thread under Xvfb as Program does, answers its message
    /// boxes (recording their texts) and reaches its private controls and handlers by name.
    /// </summary>
    public static class Ui
    {
        /// <summary>
        /// Created on the UI thread. Once it is non-null, Start returns at once, and every Run call
        /// reaches the UI thread through Invoke on this form.
        /// </summary>
        static Form host;
        /// <summary>
        /// Texts of all boxes the timer has closed, in order. Open clears it, and tests clear it
        /// before an action so that they assert only on that action's boxes.
        /// </summary>
        public static List<string> Messages = new List<string>();
        /// <summary>
        /// Exceptions that escape UI-thread event handlers. Only a test clears this list, so a test
        /// that checks it clears it just before the action.
        /// </summary>
        public static List<Exception> Errors = new List<Exception>();
        /// <summary>
        /// Every box the timer closes returns this result. Tests that change it set it back to OK
        /// in finally, because later tests rely on OK.
        /// </summary>
        public static DialogResult Answer = DialogResult.OK;

        /// <summary>
        /// Starts the thread only on the first call. It then blocks the caller until the host has
        /// loaded, because Invoke needs the host's handle and a running message loop.
        /// </summary>
        static void Start()
        {
            if (host != null) return;
            System.Net.ServicePointManager.DefaultConnectionLimit = 100;
            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                // With a handler attached before Application.Run, an exception in a handler is
                // stored here rather than shown in the default error dialog.
                Application.ThreadException += (s, e) => Errors.Add(e.Exception);
                host = new Form { Text = "test host", Width = 50, Height = 50 };
                var timer = new System.Windows.Forms.Timer { Interval = 200 };
                timer.Tick += (s, e) =>
                {
                    // Message boxes are found by their type name. ToList takes a copy because
                    // Close changes OpenForms while the loop runs.
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        // The box's text is read from its private field msgbox_text.
                        Messages.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                        // Setting DialogResult before Close makes the pending MessageBox.Show call
                        // return Answer.
                        f.DialogResult = Answer;
                        f.Close();
                    }
                };
                timer.Start();
                // Load fires once the host's handle exists and the loop is running, so from then
                // on Invoke from the test thread cannot stall.
                host.Load += (s, e) => ready.Set();
                Application.Run(host);
            });
            thread.SetApartmentState(ApartmentState.STA);
            // A background thread keeps this message loop from holding the test process open after
            // the tests end.
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
        }

        /// <summary>
        /// Invoke blocks until f has run on the UI thread. An exception thrown by f comes back to
        /// the caller through Invoke.
        /// </summary>
        public static T Run<T>(Func<T> f) { Start(); return (T)host.Invoke(f); }
        public static void Run(Action a) { Start(); host.Invoke(a); }

        /// <summary>Mono's settings provider leaves user.config open until its streams are finalized.</summary>
        public static void Collect() { GC.Collect(); GC.WaitForPendingFinalizers(); }

        static readonly FieldInfo connection = typeof(Form1).GetField("strConnection", BindingFlags.NonPublic | BindingFlags.Static);
        /// <summary>
        /// Read once when Ui is initialized, before any test changes it, so that Open can give each
        /// form the same starting connection string.
        /// </summary>
        static readonly object connection0 = connection.GetValue(null);

        public static Form1 Open()
        {
            // Run first so that the previous form's settings file is released before the new form
            // reads it.
            Collect();
            // Form1_Load takes the runner's first argument for the server; each form starts as Program's does.
            connection.SetValue(null, connection0);
            // Startup boxes of the new form, such as the licensing notice, are then the only
            // entries.
            Messages.Clear();
            // DoEvents handles the queued messages so that Form1_Load finishes before Open
            // returns. A box shown during load runs its own modal loop, in which the timer still
            // ticks and closes it.
            return Run(() => { var f = new Form1(); f.Show(); Application.DoEvents(); return f; });
        }

        /// <summary>
        /// Reads the field off the UI thread, so callers wrap reads of control properties in
        /// Ui.Run. A misspelled name fails with NullReferenceException, because GetField then
        /// returns null.
        /// </summary>
        public static T Get<T>(this Form1 f, string field)
        {
            return (T)typeof(Form1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(f);
        }

        /// <summary>
        /// Only non-public instance fields can be set this way; unlike Get, public fields are not
        /// searched.
        /// </summary>
        public static void Set(this Form1 f, string field, object value)
        {
            typeof(Form1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(f, value);
        }

        /// <summary>
        /// Runs on the UI thread. An exception thrown by the method arrives wrapped in
        /// TargetInvocationException, because MethodInfo.Invoke wraps it.
        /// </summary>
        public static object Call(this Form1 f, string method, params object[] args)
        {
            return Run(() => typeof(Form1).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).Invoke(f, args));
        }

        /// <summary>
        /// Calls an event handler with the form as sender and empty EventArgs.
        /// </summary>
        public static void Press(this Form1 f, string handler) { f.Call(handler, f, EventArgs.Empty); }

        /// <summary>
        /// The form is closed first, then finalizers release its settings file, then the WCF client
        /// is aborted. Abort drops the channel at once instead of waiting for the service.
        /// </summary>
        public static void Close(this Form1 f)
        {
            Run(() => f.Close());
            Collect();
            f.Get<System.ServiceModel.ICommunicationObject>("audioEngineClient").Abort();
        }
    }

    /// <summary>
    /// DisableParallelization keeps these classes from running alongside any other collection,
    /// because they share one UI thread, static state and the settings file.
    /// </summary>
    [CollectionDefinition("console", DisableParallelization = true)]
    public class ConsoleCollection { }

    [Collection("console")]
    public class DashboardTests
    {
        /// <summary>
        /// Reached by reflection; its indexer reads and writes settings by property name.
        /// </summary>
        static readonly System.Configuration.ApplicationSettingsBase Settings = (System.Configuration.ApplicationSettingsBase)
            typeof(Form1).Assembly.GetType("SideCARMultiChannel.Properties.Settings").GetProperty("Default").GetValue(null);

        /// <summary>The settings' defaults, saved on the UI thread (Mono's Reset and saves from two threads spoil user.config).</summary>
        public static void Defaults()
        {
            // Each test starts from these values: local licensing, DeviceDetails, both boxes off
            // and language 0.
            Ui.Run(() =>
            {
                Settings["LicensingMethod"] = "local";
                Settings["UseforTL"] = "DeviceDetails";
                Settings["displayTL"] = Settings["useDefPort"] = false;
                Settings["language_index"] = 0;
                Settings.Save();
            });
        }

        [Fact]
        public void A1_OpensWithLocalLicensingRefusedStorageMeterAndDefaultContacts()
        {
            Defaults();
            var f = Ui.Open();
            try
            {
                Assert.Contains("Local Licensing not available in this version.", Ui.Messages);
                Assert.Equal(0, f.Get<int>("validatedLicensedChannels"));
                Assert.Equal("", Ui.Run(() => f.Get<Control>("license_label").Text));
                var meter = f.Get<CircularProgressBar.CircularProgressBar>("storageMeter");
                Assert.InRange(meter.Value, 0, 100);
                // Checks the colour against the meter's value: for example 50 gives Blue, 51 gives
                // Yellow and 81 gives Red.
                Assert.Equal(meter.Value <= 50 ? "Blue" : meter.Value <= 80 ? "Yellow" : "Red", meter.ProgressColor.Name);
                Assert.Equal("contact@vendor.example", Ui.Run(() => f.Get<Control>("sales_email").Text));
                Assert.Equal("Task List", Ui.Run(() => f.Get<Control>("taskListTile").Text));
                Assert.Equal(0, Ui.Run(() => f.Get<TabControl>("mainTabControl").SelectedIndex));
            }
            finally { f.Close(); }
        }

        [Fact]
        public void A1_CloudLicensingStopsAtTheLicenceServersRefusal()
        {
            // Mono keeps no MachineGuid: a registry of the test's own gives it one, so the check reaches the licence server.
            string key = System.IO.Path.Combine(AudioSuite.Tests.TestPaths.NewTempDir(), "LocalMachine", "software", "microsoft", "cryptography");
            System.IO.Directory.CreateDirectory(key);
            System.IO.File.WriteAllText(System.IO.Path.Combine(key, "values.xml"), "<values><value name=\"MachineGuid\" type=\"string\">" + Guid.NewGuid() + "</value></values>");
            // Sets the registry root to the folder above LocalMachine, for example /tmp/x for
            // /tmp/x/LocalMachine/software/microsoft/cryptography.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", key.Substring(0, key.IndexOf("/LocalMachine")));
            Defaults();
            Ui.Run(() => Settings["LicensingMethod"] = "CLOUD");
            // The form is built but not opened with Ui.Open, so Errors can be cleared just before
            // Show, which runs the load.
            var f = Ui.Run(() => new Form1());
            try
            {
                Ui.Errors.Clear();
                Ui.Run(() => f.Show());
                // The load must raise exactly one exception, a JsonReaderException, and the form
                // must still show zero licensed channels.
                Assert.IsType<Newtonsoft.Json.JsonReaderException>(Assert.Single(Ui.Errors));
                Assert.Equal(0, f.Get<int>("validatedLicensedChannels"));
                Assert.Equal("", Ui.Run(() => f.Get<Control>("license_label").Text));
            }
            finally { f.Close(); Defaults(); }
        }

        [Fact]
        public void A1_SupportContactsComeFromSupportInformationXmlBesideTheExe()
        {
            // Written beside the executable, where the form reads it at load. The finally block
            // deletes it, and f may still be null there if Open threw.
            string file = System.IO.Path.Combine(Application.StartupPath, "supportInformation.xml");
            Defaults();
            Form1 f = null;
            try
            {
                System.IO.File.WriteAllText(file, "<support><salesPhone>111</salesPhone><salesEmail>sales@test.example</salesEmail><supportPhone>222</supportPhone>" +
                    "<supportEmail>help@test.example</supportEmail><webAddressLabel>test.example</webAddressLabel><webAddressURL>http://test.example/</webAddressURL><logoFilespec>none.png</logoFilespec></support>");
                f = Ui.Open();
                Assert.Equal("sales@test.example", Ui.Run(() => f.Get<Control>("sales_email").Text));
                Assert.Equal("222", Ui.Run(() => f.Get<Control>("support_telephone").Text));
                Assert.Equal("http://test.example/", f.Get<string>("supportURL"));
            }
            finally { System.IO.File.Delete(file); f?.Close(); }
        }

        [Fact]
        public void A1_GetConnectionDetailsTakesTheDatabaseAccountFromTheSettings()
        {
            var field = typeof(Form1).GetField("strConnection", BindingFlags.NonPublic | BindingFlags.Static);
            object before = field.GetValue(null);
            try
            {
                // GetUninitializedObject makes a Form1 without running its constructor, so no
                // window or client is created. GetConnectionDetails must be public, since
                // GetMethod here uses default flags.
                typeof(Form1).GetMethod("GetConnectionDetails").Invoke(System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(Form1)), null);
                // For example, with SQLuser sa and SQLpassword pw, the string must end in "User ID
                // =sa; password=pw".
                Assert.EndsWith("User ID =" + Settings["SQLuser"] + "; password=" + Settings["SQLpassword"], (string)field.GetValue(null));
            }
            finally { field.SetValue(null, before); }
        }

        [Fact]
        public void A2_GermanIsSavedAtOnceAndShownAtTheNextStart()
        {
            Defaults();
            var f = Ui.Open();
            // Index 4 selects German. The tile keeps its English text in this run, and the saved
            // index takes effect only at the next start.
            Ui.Run(() => f.Get<ComboBox>("language_selector").SelectedIndex = 4);
            Assert.Equal("Task List", Ui.Run(() => f.Get<Control>("taskListTile").Text));
            f.Close();
            // Reload re-reads the saved file, so the assert checks what was written, not the
            // in-memory value.
            Ui.Run(() => Settings.Reload());
            Assert.Equal(4, Settings["language_index"]);
            f = Ui.Open();
            try
            {
                Assert.Equal("Aufgabenliste", Ui.Run(() => f.Get<Control>("taskListTile").Text));
                Assert.Equal("Speichern", Ui.Run(() => f.Get<Control>("btnSave").Text));
            }
            finally { f.Close(); Defaults(); }
        }

        [Fact]
        public void A7_SettingsBoxesAreSavedOnCloseAndShownAtTheNextStart()
        {
            Defaults();
            var f = Ui.Open();
            // Each box is ticked on its own page, as a user does: Settings, then Recording Instances.
            f.Press("settingsTile_Click");
            Ui.Run(() => f.Get<CheckBox>("displaytlmetro").Checked = true);
            Ui.Run(() => { f.Get<TabControl>("mainTabControl").SelectTab(4); f.Get<CheckBox>("defPortbox").Checked = true; });
            f.Close();
            Ui.Run(() => Settings.Reload());
            f = Ui.Open();
            try
            {
                // With displaytlmetro saved checked, the form opens on tab 1; after it is
                // unchecked, the form opens on tab 0.
                Assert.Equal(1, Ui.Run(() => f.Get<TabControl>("mainTabControl").SelectedIndex));
                Assert.Equal("True True", Ui.Run(() => f.Get<CheckBox>("displaytlmetro").Checked + " " + f.Get<CheckBox>("defPortbox").Checked));
                // 3005 is the port that the ticked default-port box fills in.
                Assert.Equal("3005", Ui.Run(() => f.Get<TextBox>("txtPortNumber").Text));
                Assert.Equal("local", Settings["LicensingMethod"]);
                f.Press("settingsTile_Click");
                Ui.Run(() => f.Get<CheckBox>("displaytlmetro").Checked = false);
                f.Close();
                Ui.Run(() => Settings.Reload());
                f = Ui.Open();
                // The port box, not changed in that run, is kept.
                Assert.Equal("0 True", Ui.Run(() => f.Get<TabControl>("mainTabControl").SelectedIndex + " " + f.Get<CheckBox>("defPortbox").Checked));
            }
            finally { f.Close(); Defaults(); }
        }
    }
}

namespace AdminConsole.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test and then calls Dispose, so each test gets its own
    /// tag and its own cleanup.
    /// </summary>
    [Collection("console")]
    public class DataTests : IDisposable
    {
        /// <summary>
        /// For example t001-3f2a9c1b. The LIKE tag% patterns in Dispose also catch the derived
        /// names, such as tag-edited, tag-renamed and tag-b.
        /// </summary>
        readonly string tag = "t001-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        const string Wsdl = "http://127.0.0.1:8011/AudioService.svc?wsdl";

        /// <summary>Runs SQL on the AudioService database behind the SQL stand-in; returns the first value.</summary>
        static string Sql(string sql)
        {
            // -q, -t and -A make psql print bare values with no headers or padding, so an INSERT
            // with RETURNING gives just the new id. Double quotes in sql are escaped to fit the
            // quoted argument.
            var psi = new System.Diagnostics.ProcessStartInfo("psql", "-qtA -h 127.0.0.1 -U sqlserver -d AudioService -c \"" + sql.Replace("\"", "\\\"") + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true };
            psi.EnvironmentVariables["PGPASSWORD"] = "sqlserver";
            // The output is read before WaitForExit, so a full pipe cannot leave psql blocked
            // while the test waits for it.
            using (var p = System.Diagnostics.Process.Start(psi)) { string o = p.StandardOutput.ReadToEnd(); p.WaitForExit(); return o.Trim(); }
        }

        /// <summary>A machine and an audio device of this test's own, put in the database by the test (the licence refuses the console's Save).</summary>
        string AddMachineAndDevice()
        {
            // The device's ProductGuid is the tag itself, which tests use as the device combo's
            // SelectedValue.
            Sql("INSERT INTO dbo.\"tbl_AudioInputDevices\" (\"ProductGuid\", \"FriendlyName\", \"DeviceFriendlyName\", \"DeviceState\", \"SampleRate\", \"Channels\") " +
                "VALUES ('" + tag + "', 'Mic " + tag + "', 'USB " + tag + "', 'Active', '48000', 2)");
            // Returns the new machine's Id as text; callers parse it or compare it with the form's
            // id.
            return Sql("INSERT INTO dbo.\"tbl_MachineDetails\" (\"Machine_Name\", \"Service_Url\", \"PortNumber\") VALUES ('" + tag + "', '" + Wsdl + "', 3005) RETURNING \"Id\"");
        }

        public void Dispose()
        {
            // Removes every task, machine and device this test created, including renamed and
            // second rows.
            Sql("DELETE FROM dbo.\"tbl_RecordingDetails\" WHERE \"Task_Name\" LIKE '" + tag + "%'");
            Sql("DELETE FROM dbo.\"tbl_MachineDetails\" WHERE \"Machine_Name\" LIKE '" + tag + "%'");
            Sql("DELETE FROM dbo.\"tbl_AudioInputDevices\" WHERE \"ProductGuid\" = '" + tag + "'");
        }

        static List<string> Column(DataGridView g, string col)
        {
            // Convert.ToString turns null and DBNull cells into an empty string, so every row
            // yields a string.
            return Ui.Run(() => g.Rows.Cast<DataGridViewRow>().Select(r => Convert.ToString(r.Cells[col].Value)).ToList());
        }

        /// <summary>
        /// Returns -1 when no row has the value.
        /// </summary>
        static int RowOf(DataGridView g, string col, string value) { return Column(g, col).IndexOf(value); }

        [Fact]
        public void A3_TaskIsAddedEditedAndDeletedThroughTheForm()
        {
            string machineId = AddMachineAndDevice();
            var f = Ui.Open();
            try
            {
                var grid = f.Get<DataGridView>("dataTaskView");
                Ui.Run(() =>
                {
                    f.Get<ComboBox>("audioDevice_combo").SelectedValue = tag;
                    f.Get<ComboBox>("cmbMachine").SelectedValue = int.Parse(machineId);
                    f.Get<TextBox>("taskName_txt").Text = tag;
                    f.Get<TextBox>("filePath_txt").Text = "/tmp/" + tag;
                    // Index 1 must be saved as Channel 2, as the joined row checked below shows,
                    // for example "2|57|9050|Mic t001-…".
                    f.Get<ComboBox>("channels_combo").SelectedIndex = 1;
                    f.Get<TextBox>("portNo").Text = "9050";
                });
                Ui.Messages.Clear();
                f.Press("addTask_Click");
                // No box means the add succeeded without a validation or database error, and the
                // name box was cleared for the next entry.
                Assert.Empty(Ui.Messages);
                Assert.Equal("", Ui.Run(() => f.Get<TextBox>("taskName_txt").Text));
                int row = RowOf(grid, "Task_Name", tag);
                Assert.True(row >= 0);
                Assert.Equal("2|" + machineId + "|9050|Mic " + tag, Sql("SELECT \"Channel\" || '|' || \"Machine_Id\" || '|' || \"PortNumber\" || '|' || \"Audio_Device_Name\" FROM dbo.\"tbl_RecordingDetails\" WHERE \"Task_Name\" = '" + tag + "'"));

                // A click on column 1 of a row loads that task into the boxes and leaves add mode,
                // so the next addTask_Click updates the row.
                f.Call("dataTaskView_CellClick", grid, new DataGridViewCellEventArgs(1, row));
                Assert.False(f.Get<bool>("add_mode"));
                Assert.Equal("/tmp/" + tag, Ui.Run(() => f.Get<TextBox>("filePath_txt").Text));
                Ui.Run(() => f.Get<TextBox>("taskName_txt").Text = tag + "-edited");
                f.Press("addTask_Click");
                // Exactly one tagged row afterwards shows that the edit replaced the task instead
                // of adding a second one.
                Assert.Equal(new[] { tag + "-edited" }, Column(grid, "Task_Name").Where(n => n.StartsWith(tag)));

                f.Call("dataTaskView_CellClick", grid, new DataGridViewCellEventArgs(1, RowOf(grid, "Task_Name", tag + "-edited")));
                // Answering No to the confirmation must keep the row; Yes must delete it from both
                // the grid and the table.
                Ui.Answer = DialogResult.No;
                f.Press("deleteTask_Click");
                Assert.Contains(tag + "-edited", Column(grid, "Task_Name"));
                Ui.Answer = DialogResult.Yes;
                f.Press("deleteTask_Click");
                Assert.DoesNotContain(tag + "-edited", Column(grid, "Task_Name"));
                Assert.Equal("0", Sql("SELECT count(*) FROM dbo.\"tbl_RecordingDetails\" WHERE \"Task_Name\" LIKE '" + tag + "%'"));
            }
            finally { Ui.Answer = DialogResult.OK; f.Close(); }
        }

        /// <summary>
        /// Each row leaves one required field empty. For combos, SelectedIndex -1 clears the
        /// choice. field names the value expected in field2address, and box names the control
        /// expected to get focus.
        /// </summary>
        [Theory]
        [InlineData("", "/tmp/x", "taskName", "taskName_txt")]
        [InlineData("Task", "", "filePath", "filePath_txt")]
        [InlineData("Task", "/tmp/x", "audioDevice", "audioDevice_combo")]
        [InlineData("Task", "/tmp/x", "format", "format_combo")]
        [InlineData("Task", "/tmp/x", "samplerate", "sampleRate_combo")]
        [InlineData("Task", "/tmp/x", "channels", "channels_combo")]
        public void A3_MissingFieldShowsTheErrorLinkWhichFocusesIt(string name, string path, string field, string box)
        {
            AddMachineAndDevice();
            var f = Ui.Open();
            try
            {
                Ui.Run(() =>
                {
                    f.Get<TabControl>("mainTabControl").SelectTab(1);
                    f.Get<ComboBox>("audioDevice_combo").SelectedValue = tag;
                    f.Get<TextBox>("taskName_txt").Text = name == "" ? "" : tag;
                    f.Get<TextBox>("filePath_txt").Text = path;
                    if (box.EndsWith("_combo")) f.Get<ComboBox>(box).SelectedIndex = -1;
                });
                f.Press("addTask_Click");
                Assert.Equal(field, f.Get<string>("field2address"));
                Assert.True(Ui.Run(() => f.Get<Control>("error_semaphore").Visible));
                // Clicking the error link must hide it and focus the control named by
                // field2address.
                f.Press("error_semaphore_Click");
                Assert.False(Ui.Run(() => f.Get<Control>("error_semaphore").Visible));
                Assert.Same(f.Get<Control>(box), Ui.Run(() => f.ActiveControl));
                Assert.Equal("0", Sql("SELECT count(*) FROM dbo.\"tbl_RecordingDetails\" WHERE \"Task_Name\" = '" + tag + "'"));
            }
            finally { f.Close(); }
        }

        [Fact]
        public void A3_SaveErrorIsShownNotTakenForSuccess()
        {
            var f = Ui.Open();
            try
            {
                // A Delete with all values empty returns "success".
                Assert.Equal("success", f.Call("SaveRecordDetails", "Delete", "", "", "", "", "", "", "", "", "", "", "", ""));
                // An Add with "not a number" in that argument must return the error text, not
                // "success", and must store no row.
                string error = (string)f.Call("SaveRecordDetails", "Add", "", tag, "", "guid", "/tmp", "44100", "1", "WAV", "60", "10:00:00", "not a number", "");
                Assert.NotEqual("success", error);
                Assert.Equal("0", Sql("SELECT count(*) FROM dbo.\"tbl_RecordingDetails\" WHERE \"Task_Name\" = '" + tag + "'"));
            }
            finally { f.Close(); }
        }

        [Fact]
        public void A4_MachinesAreListedEditedAndDeletedButNotSavedPastTheLicence()
        {
            AddMachineAndDevice();
            var f = Ui.Open();
            try
            {
                var grid = f.Get<DataGridView>("dgvMachineDetails");
                Ui.Run(() => f.Get<TabControl>("mainTabControl").SelectTab(4));
                // Expects column 0 hidden and column 8 a link column: DataGridViewLinkColumn
                // reduces to "Link".
                Assert.Equal("False Link", Ui.Run(() => grid.Columns[0].Visible + " " + grid.Columns[8].GetType().Name.Replace("DataGridView", "").Replace("Column", "")));
                int row = RowOf(grid, "Machine_Name", tag);
                Assert.True(row >= 0);
                // The link in column 8 loads the machine into the edit boxes and turns the save
                // button into Update.
                f.Call("dgvMachineDetails_CellContentClick", grid, new DataGridViewCellEventArgs(8, row));
                Assert.Equal(Wsdl, Ui.Run(() => f.Get<TextBox>("txtServiceURL").Text));
                Assert.Equal("Update", Ui.Run(() => f.Get<Control>("btnSave").Text));
                Ui.Run(() => f.Get<TextBox>("txtMachineName").Text = tag + "-renamed");
                f.Press("btnSave_Click");
                // With zero licensed instances the update is refused with this box, so the grid
                // keeps the old name.
                Assert.Equal("This SideCAR is only licensed for 0 instances. Please contact our sales team to upgrade the license. Click on the Help and Support tab for more information.", Ui.Messages.Last());
                Assert.Contains(tag, Column(grid, "Machine_Name"));

                // Column 9 deletes the machine. The confirmation is answered OK, the default
                // Answer, and the row goes from both the grid and the table.
                f.Call("dgvMachineDetails_CellContentClick", grid, new DataGridViewCellEventArgs(9, row));
                Assert.Equal("Are you sure to delete this machine?", Ui.Messages.Last());
                Assert.DoesNotContain(tag, Column(grid, "Machine_Name"));
                Assert.Equal("0", Sql("SELECT count(*) FROM dbo.\"tbl_MachineDetails\" WHERE \"Machine_Name\" = '" + tag + "'"));
            }
            finally { f.Close(); }
        }

        [Fact]
        public void A4_ClickOnAnotherMachinesNameKeepsTheMachineBeingEdited()
        {
            string a = AddMachineAndDevice();
            string b = Sql("INSERT INTO dbo.\"tbl_MachineDetails\" (\"Machine_Name\", \"Service_Url\", \"PortNumber\") VALUES ('" + tag + "-b', '" + Wsdl + "', 3005) RETURNING \"Id\"");
            var f = Ui.Open();
            try
            {
                var grid = f.Get<DataGridView>("dgvMachineDetails");
                Ui.Run(() => f.Get<TabControl>("mainTabControl").SelectTab(4));
                f.Call("dgvMachineDetails_CellContentClick", grid, new DataGridViewCellEventArgs(8, RowOf(grid, "Machine_Name", tag)));
                // A click on column 1 of another machine must neither delete it nor replace the
                // machine being edited.
                f.Call("dgvMachineDetails_CellContentClick", grid, new DataGridViewCellEventArgs(1, RowOf(grid, "Machine_Name", tag + "-b")));
                Assert.DoesNotContain("Are you sure to delete this machine?", Ui.Messages);
                Assert.Equal(a, f.Get<int>("id").ToString());
                Assert.Equal(tag, Ui.Run(() => f.Get<TextBox>("txtMachineName").Text));
                Assert.Equal("1", Sql("SELECT count(*) FROM dbo.\"tbl_MachineDetails\" WHERE \"Id\" = " + b));
            }
            finally { f.Close(); }
        }

        [Theory]
        [InlineData("", Wsdl, "3005", "Please enter machine name!")]
        [InlineData("M", "", "3005", "Please enter Service URL!")]
        [InlineData("M", "http://127.0.0.1:8011/AudioService.svc", "3005", "Please enter valide Service URL!")]
        [InlineData("M", "not a url wsdl", "3005", "Please enter valide Service URL!")]
        [InlineData("M", Wsdl, "", "Please enter Port number!")]
        [InlineData("M", Wsdl, "3005", "")]
        public void A4_ValidateFormRules(string name, string url, string port, string message)
        {
            var f = Ui.Open();
            try
            {
                bool ok = Ui.Run(() =>
                {
                    f.Get<TextBox>("txtMachineName").Text = name;
                    f.Get<TextBox>("txtServiceURL").Text = url;
                    f.Get<TextBox>("txtPortNumber").Text = port;
                    // Cleared first, so the text compared below comes from this ValidateForm call
                    // alone.
                    f.Get<Control>("lblErrMsg").Text = "";
                    return (bool)typeof(Form1).GetMethod("ValidateForm", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, null);
                });
                Assert.Equal(message == "", ok);
                Assert.Equal(message, Ui.Run(() => f.Get<Control>("lblErrMsg").Text));
            }
            finally { f.Close(); }
        }

        [Fact]
        public void A4_DefaultPortBoxFillsAndClearsThePort()
        {
            var f = Ui.Open();
            try
            {
                // Ticking the box fills in 3005, and unticking it empties the port box.
                Ui.Run(() => f.Get<CheckBox>("defPortbox").Checked = true);
                Assert.Equal("3005", Ui.Run(() => f.Get<TextBox>("txtPortNumber").Text));
                Ui.Run(() => f.Get<CheckBox>("defPortbox").Checked = false);
                Assert.Equal("", Ui.Run(() => f.Get<TextBox>("txtPortNumber").Text));
            }
            finally { f.Close(); }
        }

        [Fact]
        public void A5_DevicesFromTheDatabaseTheLocalServiceAndARemoteMachine()
        {
            AddMachineAndDevice();
            var f = Ui.Open();
            try
            {
                Ui.Run(() => f.Get<TabControl>("mainTabControl").SelectTab(2));
                // The combo's items are DataRowViews, so the device's name is read from their
                // FriendlyName column.
                Assert.Contains("Mic " + tag, Ui.Run(() => f.Get<ComboBox>("audioDevice_combo").Items.Cast<System.Data.DataRowView>().Select(r => (string)r["FriendlyName"]).ToList()));
                Assert.Contains(tag, Column(f.Get<DataGridView>("dgvSelectedDevices"), "ProductGuid"));
                Assert.Contains("Microphone (Stand-in USB Audio)", Column(f.Get<DataGridView>("dgvInputDevices"), "FriendlyName"));
                Assert.Equal("Link", Ui.Run(() => f.Get<DataGridView>("dgvInputDevices").Columns[6].GetType().Name.Replace("DataGridView", "").Replace("Column", "")));
                // In a domain of its own: Mono's in-memory compile leaves this domain's client config unread.
                var domain = AppDomain.CreateDomain("remote", null, AppDomain.CurrentDomain.SetupInformation);
                // DoCallBack needs a static method. The result crosses the domain boundary as a
                // string in domain data.
                domain.DoCallBack(GetRemoteDevices);
                Assert.Contains("\"FriendlyName\":\"Microphone (Stand-in USB Audio)\"", (string)domain.GetData("result"));
            }
            finally { f.Close(); }
        }

        /// <summary>
        /// Result blocks until the remote call completes.
        /// </summary>
        static void GetRemoteDevices() { AppDomain.CurrentDomain.SetData("result", Form1.RemoteService(Wsdl).Result); }

        [Fact]
        public void A5_GetDevicesFillsTheListAfterAMachineThatDoesNotAnswer()
        {
            var domain = AppDomain.CreateDomain("button", null, AppDomain.CurrentDomain.SetupInformation);
            domain.DoCallBack(PressGetDevices);
            // Starting with "|" means the context kept no error: a null Error gives an empty name
            // before the separator.
            Assert.StartsWith("|", (string)domain.GetData("result"));
            Assert.Contains("Microphone (Stand-in USB Audio)", (string)domain.GetData("result"));
        }

        /// <summary>Presses Get Devices for a closed port, then for the service; the context runs the handler's continuations and keeps what they throw.</summary>
        static void PressGetDevices()
        {
            // The form is never shown and runs on this thread, not on Ui's UI thread.
            var f = new Form1();
            var context = new Context();
            SynchronizationContext.SetSynchronizationContext(context);
            foreach (string url in new[] { "http://127.0.0.1:9/AudioService.svc?wsdl", Wsdl })
            {
                f.Get<TextBox>("txtServiceURL").Text = url;
                // Done is reset before each press and waited on for up to 60 s, so the press for
                // closed port 9 ends before the service is pressed.
                context.Done.Reset();
                typeof(Form1).GetMethod("getRemDevs_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, new object[] { f, EventArgs.Empty });
                context.Done.WaitOne(TimeSpan.FromSeconds(60));
            }
            // The format is the type name of the last kept error, or nothing, then "|", then the
            // second subitems joined with commas.
            AppDomain.CurrentDomain.SetData("result", context.Error?.GetType().Name + "|" + string.Join(",", f.Get<ListView>("remoteDeviceList").Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text)));
        }

        class Context : SynchronizationContext
        {
            public Exception Error;
            public ManualResetEvent Done = new ManualResetEvent(false);
            /// <summary>
            /// Runs each posted continuation at once on the posting thread, keeping only the last
            /// exception thrown.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) { try { d(state); } catch (Exception e) { Error = e; } }
            /// <summary>
            /// An async void handler calls this when it ends, which releases the wait in
            /// PressGetDevices.
            /// </summary>
            public override void OperationCompleted() { Done.Set(); }
        }

        [Fact]
        public void A6_SchedulingServiceIsStartedAndStopped()
        {
            // Each wait allows 30 s. The finally block stops the service if a failed step leaves
            // it running.
            var sc = new System.ServiceProcess.ServiceController("SideCAR Scheduling Service");
            var f = Ui.Open();
            try
            {
                f.Press("strtsvc_Click");
                sc.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                f.Press("stopsvc_Click");
                sc.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
            }
            finally { f.Close(); if (sc.Status == System.ServiceProcess.ServiceControllerStatus.Running) sc.Stop(); }
        }
    }
}
