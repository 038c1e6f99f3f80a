/*
 * Tests the recording service at three levels. A whole run goes under mono-service through
 * MonoService: a copy starts, logs that it is unlicensed, and is stopped by signal. A direct
 * in-process call of the static CallMetadataApp runs against a private copy of the metadata
 * console app, and the argument lines that app logs are read back. The GetQuery helpers run
 * against the database to check connection counts and how name and value arrays are bound.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using AudioRecordingWinService.Code;
using Xunit;
using Service = AudioRecordingWinService.AudioRecordingWinService;

namespace AudioSuite.Tests
{
    public class RecordingServiceTests
    {
        /// <summary>
        /// For example, Bin("MetadataConsoleApp") gives TestPaths.Root/MetadataConsoleApp/bin.
        /// </summary>
        static string Bin(string part) => Path.Combine(TestPaths.Root, part, "bin");

        [Fact]
        public void StartsFindsItselfUnlicensedLogsTheRefusalAndStops()
        {
            // The identity edit leaves exe.config as shipped, so the service runs with its built
            // settings.
            var service = MonoService.Start(Bin("AudioRecordingWinService"), "AudioRecordingWinService.exe", c => c);
            // The log is captured before Stop, so these asserts see the state at the refusal. The
            // later service.Log read also holds what OnStop wrote.
            string log = service.WaitForLog("Task failed due to unlicensed state");
            bool stopped = service.Stop();

            Assert.Contains("AudioRecordingWinService started", log);
            Assert.Contains("Task failed due to unlicensed state: licensed == False", log);
            // Shows that the refusal ended the task before any recording began.
            Assert.DoesNotContain("StartRecording Started", log);
            Assert.True(stopped, "the service did not end on kill");
            Assert.Contains("AudioRecordingWindowsService stopped", service.Log);
        }

        [Fact]
        public void MetadataAppGetsEachValueAsOneArgumentWithQuotesRemoved()
        {
            // A copy of the metadata app, so that its Logs/ (where it records its arguments) is ours alone.
            string app = TestPaths.NewTempDir();
            foreach (var f in Directory.GetFiles(Bin("MetadataConsoleApp")))
                File.Copy(f, Path.Combine(app, Path.GetFileName(f)));
            // Settings is found by type name in the service's assembly and its Default instance is
            // changed in memory, so the in-process CallMetadataApp below sees the copied app's
            // path.
            var settings = (ApplicationSettingsBase)typeof(Service).Assembly.GetType("AudioRecordingWinService.Properties.Settings")
                .GetProperty("Default").GetValue(null);
            settings["metadataAppPath"] = Path.Combine(app, "MetadataConsoleApp.exe");
            // The space in "out dir" and the lone quote in the title check that each value still
            // arrives as one argument.
            string outDir = Path.Combine(TestPaths.NewTempDir(), "out dir");
            string guid = Guid.NewGuid().ToString();

            Service.CallMetadataApp(39071, 6, outDir, "Board \"A meeting", "WAV", guid);

            string log = "";
            // Polls up to 80 × 250 ms = 20 s until the sixth argument line shows up, because the
            // app runs as its own process and logs after the call returns.
            for (int i = 0; i < 80 && !log.Contains("ARG[5]"); i++, Thread.Sleep(250))
                log = Directory.Exists(Path.Combine(app, "Logs")) ? string.Concat(Directory.GetFiles(Path.Combine(app, "Logs")).Select(File.ReadAllText)) : "";
            // Keeps only argument lines and cuts each one from "ARG[", so any prefix before it is
            // dropped. Assert.Equal then checks both order and count.
            var args = log.Replace("\r", "").Split('\n').Where(l => l.Contains(" :: ARG[")).Select(l => l.Substring(l.IndexOf("ARG[")));
            // The guid arrives as ARG[3] ahead of the title, unlike the call's parameter order,
            // and the quote is gone from "Board A meeting".
            Assert.Equal(new[] { "ARG[0] = 39071", "ARG[1] = 6", "ARG[2] = " + outDir, "ARG[3] = " + guid, "ARG[4] = Board A meeting", "ARG[5] = WAV" }, args);
        }

        [Fact]
        public void AFailingProcedureCallLeavesNoConnectionOpen()
        {
            // A baseline is taken first, so connections that already exist don't count against the
            // call.
            int before = OpenTdsConnections();

            // Qry_GetRecordingDetails takes no @UDTable, so the call fails in ExecuteNonQuery.
            Assert.Throws<SqlException>(() => GetQuery.ExecuteDatatable("[Qry_GetRecordingDetails]", new string[0], new string[0], new DataTable { Columns = { "Id" } }));

            Assert.Equal(before, OpenTdsConnections());
        }

        /// <summary>This process's TCP connections to the SQL stand-in once the idle pooled ones are closed.</summary>
        static int OpenTdsConnections()
        {
            // Clearing the pools closes idle pooled connections, so only connections still held
            // open are counted.
            SqlConnection.ClearAllPools();
            var ss = Process.Start(new ProcessStartInfo("ss", "-tnp state established dport = :1433") { UseShellExecute = false, RedirectStandardOutput = true });
            // Counts ss lines whose process field holds "pid=<this pid>,". The trailing comma
            // keeps, for example, pid 12 from matching 123.
            return ss.StandardOutput.ReadToEnd().Split('\n').Count(l => l.Contains("pid=" + Process.GetCurrentProcess().Id + ","));
        }

        [Theory]
        [InlineData(new[] { null, "@Bogus" }, new[] { "a", "b" }, false)]   // a null name first: nothing is bound
        [InlineData(new[] { "@Bogus", "@Other" }, new[] { null, "b" }, false)] // a null value first: nothing is bound
        [InlineData(new[] { "@Bogus", null }, new[] { "a", "b" }, true)]     // the pair before the null is bound
        public void ParameterBindingStopsAtTheFirstNullNameOrValue(string[] names, string[] values, bool bogusBound)
        {
            // Record.Exception returns the exception or null instead of failing, so each data row
            // can expect either outcome.
            Exception error = Record.Exception(() =>
                GetQuery.GetDataSet("[Qry_GetRecordingDetails]", CommandType.StoredProcedure, names, values));

            // The server rejects @Bogus only if it was bound. Rows with a leading null expect no
            // error at all, which shows that binding stopped before that pair.
            if (bogusBound)
                Assert.Contains("@Bogus is not a parameter", Assert.IsType<SqlException>(error).Message);
            else
                Assert.Null(error);
        }
    }
}
