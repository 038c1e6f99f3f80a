/*
 * Tests the transcription service. One test runs a copy under mono-service with its exe.config
 * rewritten to temp scan, processing and return folders and with a private registry. A WAV and its
 * sidecar wait in the scan folder, and the test polls the log until the service ends by itself at
 * the licence check. Theories call the string extension EnumByNearestSpace and
 * Service1.GetFileNameFromUrl directly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using AWSComprehend;
using NAudio.Wave;
using SideCAR_Transcription_Service;
using Xunit;

namespace AudioSuite.Tests
{
    public class TranscriptionServiceTests
    {
        /// <summary>
        /// The built service's files, which the test copies so that edits to exe.config stay in the
        /// copy.
        /// </summary>
        static readonly string Bin = Path.Combine(TestPaths.Root, "SideCAR_Transcription_Service", "bin");

        /// <summary>
        /// Builds a leaf element; XElement writes numbers such as 1000 as their text.
        /// </summary>
        static XElement El(string name, object value) => new XElement(name, value);

        /// <summary>Job E1: the service started as the README says, with a sidecar and its WAV in ScanDir.</summary>
        [Fact]
        public void PassEndsAtTheLicenceRefusal()
        {
            // All folders and the lock file sit under one fresh temp folder, so nothing is shared
            // with other runs.
            string dir = TestPaths.NewTempDir(), svc = Path.Combine(dir, "svc"), scan = Path.Combine(dir, "scan"),
                processing = Path.Combine(dir, "processing"), ret = Path.Combine(dir, "return"), lockFile = Path.Combine(dir, "svc.lock");
            foreach (var d in new[] { svc, scan, processing, ret }) Directory.CreateDirectory(d);
            foreach (var f in Directory.GetFiles(Bin)) File.Copy(f, Path.Combine(svc, Path.GetFileName(f)));
            string cfg = Path.Combine(svc, "SideCAR_Transcription_Service.exe.config");
            var config = XDocument.Load(cfg);
            // Only the three folder settings are rewritten, each in the value child of a setting
            // element found by its name attribute; every other setting keeps its shipped value.
            foreach (var s in config.Descendants("setting"))
            {
                string name = (string)s.Attribute("name");
                if (name == "ScanDir") s.Element("value").Value = scan;
                if (name == "ProcessingDir") s.Element("value").Value = processing;
                if (name == "ReturnDir") s.Element("value").Value = ret;
            }
            config.Save(cfg);
            // Mono keeps no MachineGuid; a registry of the test's own gives it one, so the pass gets as far as the licence server.
            string key = Path.Combine(dir, "registry", "LocalMachine", "software", "microsoft", "cryptography");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"), $"<values><value name=\"MachineGuid\" type=\"string\">{Guid.NewGuid()}</value></values>");

            string guid = Guid.NewGuid().ToString();
            // At 8000 Hz, 16-bit mono, one second is 16000 bytes, so 32000 zero bytes make 2 s of
            // silence.
            using (var w = new WaveFileWriter(Path.Combine(scan, guid + ".wav"), new WaveFormat(8000, 16, 1))) w.Write(new byte[32000], 0, 32000);
            // The sidecar names the WAV and one 0–1000 ms event marked for transcription, so the
            // pass would have work if it went past the licence.
            new XDocument(new XElement("sidecar",
                new XElement("Preamble", El("TaskName", "Interview"), El("AudioFileSpec", guid + ".wav"), El("Format", "WAV"), El("Reference", guid)),
                new XElement("Events", new XElement("Event", El("EventId", 1), El("AudioEventType", "CHAPTER"), El("Pad1", "Intro"), El("Pad2", "Side A"),
                    El("StartOffset", 0), El("EndOffset", 1000), El("Transcribe", "TRUE"))))).Save(Path.Combine(scan, guid + ".xml"));

            // The lock file named by -l exists only while the service process runs, which the loop
            // below relies on.
            var psi = new ProcessStartInfo("mono-service", $"-l:{lockFile} -d:{svc} -m:sidecar-transcription-test SideCAR_Transcription_Service.exe") { UseShellExecute = false };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Points Mono's registry at the folder written above, so the MachineGuid lookup finds
            // a value.
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "registry");
            Process.Start(psi).WaitForExit();

            // The refusal ends OnStart, so the service ends by itself and mono-service removes its lock file.
            string logs = Path.Combine(svc, "Logs"), log = "";
            // Up to 300 × 100 ms = 30 s. The loop breaks once the timer line is logged and the
            // lock file is gone.
            for (int i = 0; i < 300; i++)
            {
                Thread.Sleep(100);
                log = Directory.Exists(logs) ? string.Concat(Directory.GetFiles(logs).Select(File.ReadAllText)) : "";
                if (log.Contains("iTimer Initialized") && !File.Exists(lockFile)) break;
            }
            // If the service still runs, its pid is read from the lock file and killed so no
            // process outlives the test; the assert below still fails.
            if (File.Exists(lockFile)) Process.Start("kill", File.ReadAllText(lockFile).Trim()).WaitForExit();
            Assert.False(File.Exists(lockFile), "the service went on past the licence check");
            Assert.Contains("Service Started", log);
            // EndsWith shows that nothing was logged after the timer line.
            Assert.EndsWith("iTimer Initialized: 3600000", log.TrimEnd());
            // Empty processing and return folders show that the WAV and sidecar were not moved.
            Assert.Empty(Directory.GetFileSystemEntries(processing));
            Assert.Empty(Directory.GetFileSystemEntries(ret));
        }

        /// <summary>
        /// For example, "one two" is 7 characters and fits in 10, while adding " three" would make
        /// 13, so the split falls at that space. A single word longer than the limit stays whole,
        /// and empty text yields no pieces.
        /// </summary>
        [Theory]
        [InlineData("", 10, new string[0])]
        [InlineData("aaaaaaaaaaaa", 4, new[] { "aaaaaaaaaaaa" })]
        [InlineData("one two three four five six seven", 10, new[] { "one two", "three four", "five six", "seven" })]
        [InlineData("aaaa bbbb cccc dddd", 4, new[] { "aaaa", "bbbb", "cccc", "dddd" })]
        [InlineData("hello world", 100, new[] { "hello world" })]
        public void EnumByNearestSpaceSplitsAtSpaces(string text, int length, string[] pieces)
        {
            // ToArray forces the whole sequence so it can be compared with the expected pieces.
            Assert.Equal(pieces, text.EnumByNearestSpace(length).ToArray());
        }

        /// <summary>
        /// Cases: a full URL, a relative path, a percent-escape decoded with the query dropped, and
        /// a backslash treated as a separator.
        /// </summary>
        [Theory]
        [InlineData("https://summit-demo-transcription.s3.amazonaws.com/ref_1.wav", "ref_1.wav")]
        [InlineData("folder/ref_1.wav", "ref_1.wav")]
        [InlineData("https://bucket.example/a/ref%201.wav?versionId=3", "ref 1.wav")]
        [InlineData("/srv/processing\\ref_1.wav", "ref_1.wav")]
        public void GetFileNameFromUrlKeepsTheLastSegment(string url, string name)
        {
            Assert.Equal(name, Service1.GetFileNameFromUrl(url));
        }
    }
}
