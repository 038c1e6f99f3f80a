/*
 * Tests the XML service's `StartWriting`, which listens on a UDP port for a limited time, turns
 * each pipe-separated datagram into an event, and writes an XML sidecar named by the file GUID in
 * the given directory. Each test picks a free port and starts the blocking call on a background
 * task. It then waits until the port shows in the Linux UDP table, sends datagrams, waits for the
 * call to return and reads the sidecar. Two tests go through the HTTP endpoint with the WCF
 * client, and one creates the service class in process.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using AudioSuite.Tests;
using Xunit;

namespace XMLService.Tests
{
    // Needs the 012 site on port 8012 (.ci/start.d/30-xmlservice.sh). Web.config: XMLclosetime 500 ms, expirationAddValue 30 days.
    public class XMLServiceTests
    {
        static Task<string> StartWriting(string outDir, int limit, int port, string fileGuid)
        {
            var client = new XMLServiceClient(new BasicHttpBinding(), new EndpointAddress("http://127.0.0.1:8012/XMLService.svc"));
            // The call runs on a task so the test can send datagrams while it blocks. The port
            // goes as a string, and the task name and sample values come back in the sidecar's
            // preamble.
            return Task.Run(() => client.StartWriting(44100, "WAV", 2, outDir, "7", limit, port.ToString(), "Interview", 5, fileGuid));
        }

        static int FreeUdpPort()
        {
            // Binding port 0 lets the system choose a free port, which is read back before the
            // socket closes.
            using (var u = new UdpClient(0)) return ((IPEndPoint)u.Client.LocalEndPoint).Port;
        }

        // The service listens once this machine's UDP table holds its port.
        static void WaitUntilListening(int port)
        {
            // `/proc/net/udp` shows local ports as four uppercase hex digits after a colon; port
            // 5000, for example, is matched as ":1388 ". The loop gives up after 600 × 50 ms = 30
            // s without failing; the later asserts then do.
            for (int i = 0; i < 600 && !File.ReadAllText("/proc/net/udp").Contains(":" + port.ToString("X4") + " "); i++) Thread.Sleep(50);
        }

        static void Send(int port, string datagram)
        {
            // `datagram.Length` serves as the byte count because ASCII encodes each of these
            // characters as one byte.
            using (var u = new UdpClient()) u.Send(Encoding.ASCII.GetBytes(datagram), datagram.Length, "127.0.0.1", port);
        }

        // Two recordings in a row: each sidecar holds only its own events; a datagram with too few
        // fields is skipped, and the call returns at the limit with no datagram after it.
        [Fact]
        public void StartWriting_WritesSidecarWithOneEventPerDatagram()
        {
            string outDir = TestPaths.NewTempDir(), guid = null;
            // Both recordings write to the same directory under different GUIDs. After the loop
            // `guid` holds the second one, so the checks below read the second sidecar.
            for (int r = 0; r < 2; r++)
            {
                guid = Guid.NewGuid().ToString();
                int port = FreeUdpPort();
                var call = StartWriting(outDir, 2, port, guid);   // listens 2000 - 500 ms
                WaitUntilListening(port);
                Send(port, "CHAPTER|Intro|Side A");
                Thread.Sleep(200);
                // "BAD|x" has two fields and must be missing from the events below.
                Send(port, "BAD|x");
                Send(port, "NOTE|Speaker 2|Q&A <b>");
                Thread.Sleep(200);
                Send(port, "END|Outro|Side B");
                Assert.True(call.Wait(30000), "StartWriting did not return");
            }

            var doc = XDocument.Load(Path.Combine(outDir, guid + ".xml"));
            var pre = doc.Root.Element("Preamble");
            Assert.Equal("Interview", (string)pre.Element("TaskName"));
            Assert.Equal(guid + ".WAV", (string)pre.Element("AudioFileSpec"));
            Assert.Equal("44100", (string)pre.Element("SampleRate"));
            Assert.Equal("2", (string)pre.Element("Channels"));
            Assert.Equal(guid, (string)pre.Element("Reference"));
            var written = DateTime.Parse((string)pre.Element("WriteTime"), CultureInfo.InvariantCulture);
            var expires = DateTime.Parse((string)pre.Element("Expiration"), CultureInfo.InvariantCulture);
            // Rounding to whole days absorbs any small gap between the two stored times.
            Assert.Equal(30, Math.Round((expires - written).TotalDays));

            var events = doc.Root.Element("Events").Elements("Event").ToList();
            // The first event, `STARTREC`, is added by the service itself; for it only the type
            // and `Pad1` are compared, for the others all three fields.
            Assert.Equal(new[] { "STARTREC|Recording Started", "CHAPTER|Intro|Side A", "NOTE|Speaker 2|Q&A <b>", "END|Outro|Side B" },
                events.Select(e => string.Join("|", new[] { "AudioEventType", "Pad1", "Pad2" }.Select(n => (string)e.Element(n)).Take(e.Element("AudioEventType").Value == "STARTREC" ? 2 : 3))));
            // Event ids count from 0 in order, and each event starts at the offset where the one
            // before it ended.
            Assert.Equal(new[] { "0", "1", "2", "3" }, events.Select(e => (string)e.Element("EventId")));
            Assert.Equal(0, (long)events[0].Element("StartOffset"));
            for (int i = 1; i < events.Count; i++)
                Assert.Equal((long)events[i].Element("StartOffset"), (long)events[i - 1].Element("EndOffset"));
            Assert.True((long)events[3].Element("EndOffset") >= 1500);
            Assert.True((long)events[3].Element("EndOffset") >= (long)events[3].Element("StartOffset"));
        }

        // Two overlapping calls on their own service instances, in this process: each keeps its own clock and event indices.
        [Fact]
        public void StartWriting_OverlappingCallsKeepTheirOwnEvents()
        {
            string outDir = TestPaths.NewTempDir();
            int port1 = FreeUdpPort(), port2 = FreeUdpPort();
            // The first call gets no datagram and the second gets one. The expected ids, "0" for
            // first and "0","1" for second, show the two instances share no event list or counter.
            var first = Task.Run(() => new XMLWcfService.XMLService().StartWriting(44100, "WAV", 2, outDir, "7", 2, port1.ToString(), "Interview", 5, "first"));
            WaitUntilListening(port1);
            var second = Task.Run(() => new XMLWcfService.XMLService().StartWriting(44100, "WAV", 2, outDir, "8", 2, port2.ToString(), "Interview", 6, "second"));
            WaitUntilListening(port2);
            Send(port2, "CHAPTER|Intro|Side A");
            Assert.True(Task.WaitAll(new Task[] { first, second }, 30000), "StartWriting did not return");
            foreach (var (name, ids) in new[] { ("first", new[] { "0" }), ("second", new[] { "0", "1" }) })
                Assert.Equal(ids, XDocument.Load(Path.Combine(outDir, name + ".xml")).Root.Element("Events").Elements("Event").Select(e => (string)e.Element("EventId")));
        }

        [Fact]
        public void StartWriting_RefusesSidecarNameWithInvalidCharacters()
        {
            string dir = TestPaths.NewTempDir(), outDir = Path.Combine(dir, "out");
            Directory.CreateDirectory(outDir);
            int port = FreeUdpPort();
            // "../escape" as the GUID would put the sidecar outside `outDir`.
            var call = StartWriting(outDir, 1, port, "../escape");
            WaitUntilListening(port);
            Thread.Sleep(1000);
            Send(port, "END|Outro|Side B");
            // `Task.Wait` wraps a fault in an exception whose `InnerException` is the
            // `FaultException`. A timeout instead returns false, which `IsCompleted` catches.
            var error = Record.Exception(() => call.Wait(30000));
            Assert.True(call.IsCompleted, "StartWriting did not return");
            Assert.True(error == null || error.InnerException is FaultException, error?.ToString());
            // The search covers `dir` and everything under it, so a file written beside `outDir`
            // also fails the test.
            Assert.Empty(Directory.GetFiles(dir, "*.xml", SearchOption.AllDirectories));
        }
    }
}
