/*
 * Runs the built metadata console app as its own Mono process and sends it UDP datagrams on a port
 * unique to each test. Afterwards it reads the XML file the app writes once its limit is reached.
 * The arguments are the port, the limit in seconds, the output directory and the file GUID,
 * followed by Interview and WAV. The event offsets must chain: the STARTREC event starts at 0 and
 * ends where the next event starts.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace AudioSuite.Tests
{
    public class MetadataConsoleAppTests
    {
        static readonly string Exe = Path.Combine(TestPaths.Root, "MetadataConsoleApp", "bin", "MetadataConsoleApp.exe");

        /// <summary>Runs the app as its own process with an 8 s limit (it writes 5 s early), sends the datagrams and returns the written events.</summary>
        static XElement[] Record(int port, params string[] datagrams)
        {
            string outDir = TestPaths.NewTempDir();
            string guid = Guid.NewGuid().ToString();
            using (var p = TestPaths.StartMono(Exe, $"{port} 8 \"{outDir}\" {guid} Interview WAV"))
            using (var udp = new UdpClient())
            {
                // Gives the app a second to start listening before the first datagram is sent.
                Thread.Sleep(1000);
                foreach (var d in datagrams)
                {
                    byte[] bytes = Encoding.ASCII.GetBytes(d);
                    udp.Send(bytes, bytes.Length, "127.0.0.1", port);
                    Thread.Sleep(200);
                }
                Assert.True(p.WaitForExit(15000), "the app did not close after its limit");
            }
            var doc = XDocument.Load(Path.Combine(outDir, guid + ".xml"));
            // Reference must be the GUID passed on the command line, and Format must be the last
            // argument.
            Assert.Equal(guid, doc.Root.Element("Preamble").Element("Reference").Value);
            Assert.Equal("WAV", doc.Root.Element("Preamble").Element("Format").Value);
            return doc.Root.Element("Events").Elements("Event").ToArray();
        }

        static long Offset(XElement e, string name) => long.Parse(e.Element(name).Value);

        [Fact]
        public void WritesOneEventPerDatagramAfterStartRec()
        {
            // The datagram's fields are type|Pad1|Pad2|Transcribe, and Transcribe is written
            // upper-cased.
            var events = Record(39051, "CHAPTER|Intro|Side A|True");

            Assert.Equal(new[] { "STARTREC", "CHAPTER" }, events.Select(e => e.Element("AudioEventType").Value));
            // Event ids count from 0 for STARTREC, so the datagram's event is 1.
            Assert.Equal("1", events[1].Element("EventId").Value);
            Assert.Equal("Intro", events[1].Element("Pad1").Value);
            Assert.Equal("Side A", events[1].Element("Pad2").Value);
            Assert.Equal("TRUE", events[1].Element("Transcribe").Value);
            Assert.Equal(0, Offset(events[0], "StartOffset"));
            Assert.Equal(Offset(events[1], "StartOffset"), Offset(events[0], "EndOffset"));
            Assert.True(Offset(events[1], "EndOffset") >= Offset(events[1], "StartOffset"));
        }

        [Fact]
        public void ShortDatagramIsSkippedAndInvalidCharactersAreStripped()
        {
            // "BAD|x" has only two fields and yields no event; the second datagram carries a
            // control character inside Pad1.
            var events = Record(39052, "BAD|x", "AD|Spot\u0001one|B|false");

            Assert.Equal(new[] { "STARTREC", "AD" }, events.Select(e => e.Element("AudioEventType").Value));
            // Id 1 shows that the skipped datagram used up no id.
            Assert.Equal("1", events[1].Element("EventId").Value);
            Assert.Equal("Spotone", events[1].Element("Pad1").Value);
            Assert.Equal("FALSE", events[1].Element("Transcribe").Value);
            Assert.Equal(Offset(events[1], "StartOffset"), Offset(events[0], "EndOffset"));
        }

        // Datagrams keep coming, one a millisecond, while the file is written (limit 6 s: at 1 s).
        [Fact]
        public void DatagramsArrivingWhileTheFileIsWrittenLeaveItWhole()
        {
            string outDir = TestPaths.NewTempDir(), guid = Guid.NewGuid().ToString();
            byte[] bytes = Encoding.ASCII.GetBytes("CHAPTER|Intro|Side A|True");
            using (var p = TestPaths.StartMono(Exe, $"39053 6 \"{outDir}\" {guid} Interview WAV"))
            using (var udp = new UdpClient())
            {
                while (!p.WaitForExit(1)) udp.Send(bytes, bytes.Length, "127.0.0.1", 39053);
                Assert.Equal(0, p.ExitCode);
            }
            var events = XDocument.Load(Path.Combine(outDir, guid + ".xml")).Root.Element("Events").Elements("Event").ToArray();
            // The file must load as XML with many events, and their ids must run 0, 1, 2 and on
            // with no gaps or repeats.
            Assert.True(events.Length > 10, events.Length + " event(s)");
            Assert.Equal(Enumerable.Range(0, events.Length).Select(i => i.ToString()), events.Select(e => e.Element("EventId").Value));
        }
    }
}
