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
        static Form host;
        public static List<string> Messages = new List<string>();
        public static DialogResult Answer = DialogResult.OK;

        static void Start()
        {
            if (host != null) return;
            System.Net.ServicePointManager.DefaultConnectionLimit = 100;
            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                host = new Form { Text = "test host", Width = 50, Height = 50 };
                var timer = new System.Windows.Forms.Timer { Interval = 200 };
                timer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        Messages.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                        f.DialogResult = Answer;
                        f.Close();
                    }
                };
                timer.Start();
                host.Load += (s, e) => ready.Set();
                Application.Run(host);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
        }

        public static T Run<T>(Func<T> f) { Start(); return (T)host.Invoke(f); }
        public static void Run(Action a) { Start(); host.Invoke(a); }

        /// <summary>Mono's settings provider leaves user.config open until its streams are finalized.</summary>
        public static void Collect() { GC.Collect(); GC.WaitForPendingFinalizers(); }

        public static Form1 Open()
        {
            Collect();
            Messages.Clear();
            return Run(() => { var f = new Form1(); f.Show(); Application.DoEvents(); return f; });
        }

        public static T Get<T>(this Form1 f, string field)
        {
            return (T)typeof(Form1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(f);
        }

        public static void Set(this Form1 f, string field, object value)
        {
            typeof(Form1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(f, value);
        }

        public static object Call(this Form1 f, string method, params object[] args)
        {
            return Run(() => typeof(Form1).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).Invoke(f, args));
        }

        public static void Click(this Form1 f, string handler) { f.Call(handler, f, EventArgs.Empty); }

        public static void Close(this Form1 f)
        {
            Run(() => f.Close());
            Collect();
            f.Get<System.ServiceModel.ICommunicationObject>("wcf_obj0").Abort();
        }
    }

    [CollectionDefinition("console", DisableParallelization = true)]
    public class ConsoleCollection { }

    [Collection("console")]
    public class DashboardTests
    {
        static readonly System.Configuration.ApplicationSettingsBase Settings = (System.Configuration.ApplicationSettingsBase)
            typeof(Form1).Assembly.GetType("SideCARMultiChannel.Properties.Settings").GetProperty("Default").GetValue(null);

        /// <summary>The settings' defaults, saved (Mono's Reset leaves an unreadable user.config).</summary>
        public static void Defaults()
        {
            Ui.Run(() =>
            {
                Settings["LicensingMethod"] = "local";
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
                Assert.Equal(meter.Value <= 50 ? "Blue" : meter.Value <= 80 ? "Yellow" : "Red", meter.ProgressColor.Name);
                Assert.Equal("contact@vendor.example", Ui.Run(() => f.Get<Control>("sales_email").Text));
                Assert.Equal("Task List", Ui.Run(() => f.Get<Control>("taskListTile").Text));
                Assert.Equal(0, Ui.Run(() => f.Get<TabControl>("metroTabControl1").SelectedIndex));
            }
            finally { f.Close(); }
        }

        [Fact]
        public void A1_SupportContactsComeFromSupportInformationXmlBesideTheExe()
        {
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
        public void A2_GermanIsSavedAtOnceAndShownAtTheNextStart()
        {
            Defaults();
            var f = Ui.Open();
            Ui.Run(() => f.Get<ComboBox>("language_selector").SelectedIndex = 4);
            Assert.Equal("Task List", Ui.Run(() => f.Get<Control>("taskListTile").Text));
            f.Close();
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
        public void A7_DisplayTLOpensTheTaskListAndSettingsAreSavedOnClose()
        {
            Defaults();
            Ui.Run(() => Settings["displayTL"] = true);
            var f = Ui.Open();
            Assert.Equal(1, Ui.Run(() => f.Get<TabControl>("metroTabControl1").SelectedIndex));
            Ui.Run(() => Settings["useDefPort"] = true);
            f.Close();
            Ui.Run(() => Settings.Reload());
            try { Assert.Equal("True True", Settings["displayTL"] + " " + Settings["useDefPort"]); }
            finally { Defaults(); }
        }
    }
}
