/*
 * Runs the built conversion service as a separate Mono process against temporary scan directories,
 * filled with recordings and their XML manifests. Start launches the service with its configured
 * scan directory, delete flag and scan interval rewritten. Each test waits for log lines marking
 * the end of a pass or a format change, stops the process, then inspects the files and each
 * manifest's Format element. The collected log is the assertion message, so a failure shows what
 * the service wrote.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace AudioSuite.Tests
{
    public class ConversionServiceTests
    {
        /// <summary>A recording as the metadata app leaves it: &lt;Reference&gt;.xml and, for a WAV, one second of a 440 Hz tone.</summary>
        static void Recording(string dir, string reference, string format, int expiresInDays)
        {
            // The reference may contain relative directories, so the audio file can land outside
            // dir, while the manifest is always saved directly in dir under the reference's file
            // name.
            string spec = Path.Combine(dir, reference);
            Directory.CreateDirectory(dir);
            Directory.CreateDirectory(Path.GetDirectoryName(spec));
            // Expiration is written in the current culture's date format; a negative expiresInDays
            // makes the recording already expired.
            new XElement("sidecar", new XElement("Preamble",
                new XElement("AudioFileSpec", Path.GetFileName(reference) + "." + format.ToLower()),
                new XElement("Format", format),
                new XElement("Reference", reference),
                new XElement("Expiration", DateTime.Now.AddDays(expiresInDays).ToString())), new XElement("Events"))
                .Save(Path.Combine(dir, Path.GetFileName(reference) + ".xml"));
            // Any format other than WAV gets a fixed four-byte file, which a later test expects to
            // keep that length.
            if (format != "WAV") { File.WriteAllBytes(spec + "." + format, new byte[] { 0xFF, 0xFB, 0x90, 0x00 }); return; }
            using (var w = new BinaryWriter(File.Create(spec + ".WAV")))
            {
                // Writes a 44-byte PCM header: a 16-byte fmt chunk, one channel, 8000 Hz, 16000
                // bytes per second, 2-byte blocks and 16 bits. The 16000-byte data chunk holds
                // 8000 samples, which is one second.
                w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + 16000); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
                w.Write(Encoding.ASCII.GetBytes("data")); w.Write(16000);
                for (int i = 0; i < 8000; i++) w.Write((short)(8000 * Math.Sin(2 * Math.PI * 440 * i / 8000)));
            }
        }

        static string Format(string dir, string name) => XDocument.Load(Path.Combine(dir, name + ".xml")).Root.Element("Preamble").Element("Format").Value;

        /// <summary>Starts a copy of the service on scanDir against the AudioWcfService on 8011, scanning every scanInterval minutes.</summary>
        static MonoService Start(string scanDir, bool deleteAfterConverted, int scanInterval = 240) =>
            MonoService.Start(Path.Combine(TestPaths.Root, "SideCAR_Automated_Conversion_Service", "bin"),
                "SideCAR_Automated_Conversion_Service.exe",
                c => c.Replace("<value>/tmp/SideCAR/AUDIO</value>", "<value>" + scanDir + "</value>")
                      .Replace("<value>False</value>", "<value>" + deleteAfterConverted + "</value>")
                      .Replace("<value>240</value>", "<value>" + scanInterval + "</value>"));

        /// <summary>Starts a copy of the service on scanDir and waits for its first pass to end.</summary>
        static string RunOnePass(string scanDir, bool deleteAfterConverted)
        {
            // The default 240-minute interval means only the first pass runs before the process is
            // stopped.
            var service = Start(scanDir, deleteAfterConverted);
            string log = service.WaitForLog("Uplist cleared", 120);
            Assert.True(service.Stop(), "the service did not end on kill");
            return log;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void OnlyTheExpiredWavBecomesMp3(bool deleteAfterConverted)
        {
            string scan = TestPaths.NewTempDir();
            Recording(scan, "expired", "WAV", -1);
            Recording(scan, "current", "WAV", 1);
            // Covers three cases: a WAV past its expiration, a WAV not yet expired, and an expired
            // recording already in MP3.
            Recording(scan, "archived", "MP3", -1);

            string log = RunOnePass(scan, deleteAfterConverted);

            byte[] mp3 = File.ReadAllBytes(Path.Combine(scan, "expired.MP3"));
            // Accepts an MP3 that starts either with an ID3 tag or with a frame sync.
            Assert.True(mp3.Length > 1000 && (Encoding.ASCII.GetString(mp3, 0, 3) == "ID3" || (mp3[0] == 0xFF && (mp3[1] & 0xE0) == 0xE0)), log);
            Assert.Equal("MP3", Format(scan, "expired"));
            Assert.Equal(!deleteAfterConverted, File.Exists(Path.Combine(scan, "expired.WAV")));
            Assert.False(File.Exists(Path.Combine(scan, "current.MP3")));
            Assert.Equal("WAV", Format(scan, "current"));
            Assert.True(File.Exists(Path.Combine(scan, "current.WAV")));
            // The existing MP3 still has four bytes, so it was not rewritten.
            Assert.Equal(4, new FileInfo(Path.Combine(scan, "archived.MP3")).Length);
            // The directory must hold exactly these files; expired.WAV stays only when
            // deleteAfterConverted is false.
            Assert.Equal(new[] { "archived.MP3", "archived.xml", "current.WAV", "current.xml", "expired.MP3", "expired.xml" }.Concat(deleteAfterConverted ? new string[0] : new[] { "expired.WAV" }).OrderBy(n => n, StringComparer.Ordinal),
                Directory.GetFiles(scan).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public void AManifestThatCannotBeReadSkipsOnlyItself()
        {
            string scan = TestPaths.NewTempDir();
            Recording(scan, "first", "WAV", -1);
            // One manifest has an unparseable Expiration and one has none; both valid recordings
            // around them must still be converted.
            File.WriteAllText(Path.Combine(scan, "baddate.xml"), "<sidecar><Preamble><AudioFileSpec>baddate.wav</AudioFileSpec><Format>WAV</Format><Reference>baddate</Reference><Expiration>next week</Expiration></Preamble></sidecar>");
            File.WriteAllText(Path.Combine(scan, "noexpiration.xml"), "<sidecar><Preamble><AudioFileSpec>noexpiration.wav</AudioFileSpec><Format>WAV</Format><Reference>noexpiration</Reference></Preamble></sidecar>");
            Recording(scan, "last", "WAV", -1);

            string log = RunOnePass(scan, false);

            Assert.True(File.Exists(Path.Combine(scan, "first.MP3")) && File.Exists(Path.Combine(scan, "last.MP3")), log);
            Assert.Equal("MP3", Format(scan, "first"));
            Assert.Equal("MP3", Format(scan, "last"));
        }

        [Fact]
        public void ARecordingAddedAfterTheFirstScanIsConvertedAtTheNext()
        {
            string scan = TestPaths.NewTempDir();
            // A one-minute interval lets a second pass run within the 150 wait below.
            var service = Start(scan, false, 1);
            service.WaitForLog("Uplist cleared", 120);
            // The recording is added only after the first pass ends, so only a later pass can
            // convert it.
            Recording(scan, "later", "WAV", -1);

            string log = service.WaitForLog("[FORMAT] changed", 150);
            Assert.True(service.Stop(), "the service did not end on kill");

            Assert.True(File.Exists(Path.Combine(scan, "later.MP3")), log);
            Assert.Equal("MP3", Format(scan, "later"));
        }

        [Theory]
        [InlineData("../outside/rec")]
        [InlineData("../scan2/rec")]
        public void AReferenceThatLeavesTheScanDirIsSkipped(string reference)
        {
            // scan is a subdirectory of a fresh temp directory, so "../outside" and "../scan2" are
            // its siblings. Because "scan2" begins with "scan", the reference must be judged by
            // whole path segments, not by a string prefix.
            string scan = Path.Combine(TestPaths.NewTempDir(), "scan");
            Recording(scan, reference, "WAV", -1);

            // Deletion is on, so a conversion would also remove the WAV that is checked below.
            string log = RunOnePass(scan, true);

            Assert.Contains("Reference outside of scan directory, skipped: " + reference, log);
            Assert.True(File.Exists(Path.Combine(scan, reference + ".WAV")));
            Assert.False(File.Exists(Path.Combine(scan, reference + ".MP3")));
            // The manifest sits in scan under the reference's file name, rec.xml.
            Assert.Equal("WAV", Format(scan, Path.GetFileName(reference)));
        }
    }
}
