/*
 * Exercises the audio service end to end. Most tests call it through a SOAP client on port 8011,
 * while a few host or construct the service class in-process to reach its web GET endpoint or its
 * static player list. Helpers write a 16 kHz mono test tone, request timed recordings into new
 * temp directories and estimate a WAV's pitch from zero crossings. Recordings and conversions are
 * then checked by format, length and frequency. Recording waits by sleeping past the requested
 * limit, so the tests depend on the service finishing within that margin.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel.Web;
using System.Threading;
using AudioSuite.Tests.AudioEngine;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using Xunit;

namespace AudioSuite.Tests
{
    /// <summary>AudioWcfService hosted as .ci/start.d/20-audioservice.sh starts it, called through its WCF client.</summary>
    public class AudioServiceTests
    {
        /// <summary>
        /// Each access builds a new client and channel.
        /// </summary>
        static IAudioService Svc => new AudioServiceClient("http://127.0.0.1:8011/AudioService.svc").Channel;

        /// <summary>A mono WAV holding a 440 Hz tone (or silence with gain 0).</summary>
        static string Tone(double seconds, double gain = 0.25)
        {
            string path = Path.Combine(TestPaths.NewTempDir(), "in.wav");
            var tone = new SignalGenerator(16000, 1) { Frequency = 440, Gain = gain };
            // Take cuts the endless generator to the given duration, and CreateWaveFile16 writes
            // it as 16-bit samples at 16000 Hz.
            WaveFileWriter.CreateWaveFile16(path, tone.Take(TimeSpan.FromSeconds(seconds)));
            return path;
        }

        /// <summary>Frequency of the first channel over the middle half of a WAV, from its zero crossings.</summary>
        static double Hz(string wav)
        {
            using (var r = new WaveFileReader(wav))
            {
                int ch = r.WaveFormat.Channels;
                var s = new float[r.SampleCount * ch];
                r.ToSampleProvider().Read(s, 0, s.Length);
                // Keeps only the first channel of the interleaved samples.
                var left = Enumerable.Range(0, s.Length / ch).Select(i => s[i * ch]).ToArray();
                int from = left.Length / 4, to = left.Length * 3 / 4, crossings = 0;
                // Counts sign changes between neighbouring samples in the middle half only,
                // leaving out the start and end of the file.
                for (int i = from + 1; i < to; i++) if (left[i - 1] < 0 != left[i] < 0) crossings++;
                // A sine crosses zero twice per cycle, so crossings/2 divided by the span's
                // seconds gives Hz. For example, a 3 s 440 Hz tone at 16000 Hz has 24000 middle
                // samples (1.5 s) and about 1320 crossings, and 1320/2/1.5 = 440.
                return crossings / 2.0 / ((to - from) / (double)r.WaveFormat.SampleRate);
            }
        }

        /// <summary>
        /// Requests a recording of `seconds` into a new temp directory under a fresh GUID and
        /// returns the path the service should write: the GUID plus the lower-cased format, inside
        /// that directory.
        /// </summary>
        static string Record(string deviceId, int seconds, int rate = 16000, int channels = 1, bool task = false, bool wait = true, string format = "WAV")
        {
            string dir = TestPaths.NewTempDir(), guid = Guid.NewGuid().ToString();
            if (task) Svc.StartRecording(rate, format, channels, dir, deviceId, seconds, guid);
            else Assert.Equal("Recording", Svc.StartRecordings(rate, format, channels, dir, deviceId, seconds, guid));
            // Sleeps the limit plus 1.5 s, for example 4500 ms for 3 s; with wait false the caller
            // must wait before reading the file.
            if (wait) Thread.Sleep(seconds * 1000 + 1500);
            return Path.Combine(dir, guid + "." + format.ToLower());
        }

        [Fact]
        public void ListsInputAndOutputDevices()
        {
            var devices = Svc.GetAllAudioDevices();

            Assert.NotEmpty(devices.AudioIN);
            Assert.All(devices.AudioIN, d =>
            {
                // Input IDs are expected wrapped in braces, unlike the output IDs checked below.
                Assert.Matches("^{[-0-9a-f]{36}}$", d.ID);
                Assert.Equal("Active", d.State);
                Assert.True(int.Parse(d.SampleRate) > 0 && int.Parse(d.Channels) > 0);
            });
            Assert.NotEmpty(devices.AudioOut);
            Assert.All(devices.AudioOut, d => Assert.Matches("^[-0-9a-f]{36}$", d.ID));
        }

        [Theory]
        [InlineData(false, 16000, 1, 3)]
        [InlineData(true, 8000, 2, 2)]
        public void RecordsLimitSecondsInTheRequestedFormat(bool task, int rate, int channels, int limit)
        {
            // Two recordings that overlap in time, on the two input devices in two formats, as the
            // recording service starts one per scheduled row without waiting.
            var devices = Svc.GetAllAudioDevices().AudioIN;
            // The first recording is started without waiting, and the second call's sleep of
            // limit+1 plus 1.5 s covers both. For the first row this is 3 s at 16000 Hz mono on
            // device 0, then 4 s at 44100 Hz with 3-1 = 2 channels on device 1.
            var first = (wav: Record(devices[0].ID, limit, rate, channels, task, wait: false), rate, channels, limit);
            var second = (wav: Record(devices[1].ID, limit + 1, 44100, 3 - channels, task), rate: 44100, channels: 3 - channels, limit: limit + 1);

            foreach (var rec in new[] { first, second })
                using (var r = new WaveFileReader(rec.wav))
                {
                    Assert.Equal(rec.rate, r.WaveFormat.SampleRate);
                    Assert.Equal(rec.channels, r.WaveFormat.Channels);
                    // The file may be up to 0.2 s shorter or 0.4 s longer than the limit.
                    Assert.InRange(r.TotalTime.TotalSeconds, rec.limit - 0.2, rec.limit + 0.4);
                }
        }

        [Fact]
        public void RecordsAnMp3WhenTheFormatIsMp3()
        {
            string mp3 = Record(Svc.GetAllAudioDevices().AudioIN[0].ID, 2, format: "MP3");

            byte[] head = File.ReadAllBytes(mp3);
            // Checks the 11-bit MPEG frame sync: 0xFF, then a byte whose top three bits are set.
            Assert.True(head[0] == 0xFF && (head[1] & 0xE0) == 0xE0, "the MP3 does not start with a frame");
            using (var r = new Mp3FileReader(mp3))
                Assert.InRange(r.TotalTime.TotalSeconds, 1.8, 2.4);
        }

        [Fact]
        public void RecordsThroughTheWebGetRecordUri()
        {
            // Binding port 0 lets the OS pick a free port, which is read and then released so the
            // in-process web host can listen on it.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/", dir = TestPaths.NewTempDir();
            free.Stop();
            using (var host = new WebServiceHost(typeof(AudioWcfService.AudioService), new Uri(url)))
            {
                host.Open();
                // The Record GET takes the StartRecordings parameters as query arguments; the
                // directory path is escaped for the query string.
                string reply = new WebClient().DownloadString(url + "Record?samplerate=16000&format=WAV&channels=1&filespec=" + Uri.EscapeDataString(dir)
                    + "&Product_GUID=" + Svc.GetAllAudioDevices().AudioIN[0].ID + "&limit=1&fileGuid=web");
                // The string reply comes back as XML, so the status appears as element text.
                Assert.Contains(">Recording<", reply);
            }
            Assert.True(File.Exists(Path.Combine(dir, "web.wav")));
        }

        [Fact]
        public void ReleasesThePlayedFileWhenPlayedAgainOrStopped()
        {
            string wav = Tone(3), id = Guid.NewGuid().ToString();

            // Playing the same id twice and then stopping it must leave no handle open on the WAV.
            AudioWcfService.AudioService.CreateInstance(id, 0, wav, 0, 3);
            AudioWcfService.AudioService.CreateInstance(id, 0, wav, 0, 3);
            new AudioWcfService.AudioService().Stop(id);
            Thread.Sleep(300);
            // Opening with FileShare.None throws if any handle to the file is still open, which
            // fails the test.
            File.Open(wav, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }

        [Fact]
        public void PlaysASpanThenPausesAndStops()
        {
            string wav = Tone(4), id = Svc.GetAllAudioDevices().AudioOut[1].ID;

            Assert.Equal("Playing", Svc.Play(wav, id, 1, 3));
            Svc.Pause(id);
            Svc.Stop(id);
            // For a missing file, Play returns the error message text instead of a status.
            Assert.Contains("Could not find file", Svc.Play(wav + ".missing", id, 0, 1));
        }

        [Fact]
        public void ConvertsWavToMp3AndBack()
        {
            string wav = Tone(3), mp3 = wav + ".mp3", back = wav + ".back.wav";

            Svc.Convert(wav, mp3, "MP3");
            byte[] head = File.ReadAllBytes(mp3);
            Assert.True(head[0] == 0xFF && (head[1] & 0xE0) == 0xE0, "the MP3 does not start with a frame");
            Svc.Convert(mp3, back, "wav");
            using (var r = new WaveFileReader(back))
            {
                Assert.Equal(16000, r.WaveFormat.SampleRate);
                // A 3 s tone may come back up to 0.3 s longer after the MP3 round trip.
                Assert.InRange(r.TotalTime.TotalSeconds, 3.0, 3.3);
            }
            Assert.InRange(Hz(back), 430, 450);
        }

        [Theory]
        [InlineData(true, "Hello Suffix")]
        [InlineData(false, "Hello ")]
        public void GetDataAndGetDataUsingDataContract(bool boolValue, string expected)
        {
            Assert.Equal("You entered: 42", Svc.GetData(42));
            // With BoolValue true the service appends "Suffix" to the string; with false the
            // string comes back unchanged.
            Assert.Equal(expected, Svc.GetDataUsingDataContract(new CompositeType { BoolValue = boolValue, StringValue = "Hello " }).StringValue);
        }

        // The capture devices of the stand-in sound hardware give 440 Hz (first) and 880 Hz (second).
        [Theory]
        [InlineData(1, false, 880)]
        [InlineData(1, true, 880)]
        [InlineData(-1, false, 440)]
        public void RecordsFromTheDeviceWhoseIdMatchesElseTheFirst(int device, bool stripBraces, int hz)
        {
            // Index -1 means a random GUID that matches no device, so the service must fall back
            // to the first device.
            string id = device < 0 ? Guid.NewGuid().ToString() : Svc.GetAllAudioDevices().AudioIN[device].ID;
            if (stripBraces) id = id.Trim('{', '}');

            Assert.InRange(Hz(Record(id, 2)), hz - 10, hz + 10);
        }

        [Theory]
        [InlineData(1, 2)]
        [InlineData(3, 5)]
        public void PlaysFromStartOffsetUntilEndOffsetOrTheEndOfTheFile(int start, int end)
        {
            string wav = Tone(4), id = Guid.NewGuid().ToString();

            // Plays from the start to the end second of a 4 s tone. (1,2) is a 1 s span, and (3,5)
            // stops at the file's end after 1 s, so in both cases playback is running at 0.5 s and
            // has stopped by 1.5 s.
            AudioWcfService.AudioService.CreateInstance(id, 0, wav, start, end);
            // players is the service's static list; WaveOut_evnt is the output of the entry with
            // this id.
            var player = AudioWcfService.AudioService.players.Single(p => p.ID == id).WaveOut_evnt;
            Thread.Sleep(500);
            Assert.Equal(PlaybackState.Playing, player.PlaybackState);
            Thread.Sleep(1000);
            Assert.Equal(PlaybackState.Stopped, player.PlaybackState);
        }

        [Fact]
        public void ConvertWritesNothingForAnUnknownFormat()
        {
            string wav = Tone(1);

            Svc.Convert(wav, wav + ".ogg", "ogg");
            Assert.False(File.Exists(wav + ".ogg"));
        }

        [Fact]
        public void Mp3ToWaveCopiesAWavInput()
        {
            // Silence: no byte pair in it looks like an MP3 frame header, so reading it as MP3 fails.
            string wav = Tone(2, gain: 0), back = wav + ".copy.wav";

            // Converting a WAV to "wav" must yield a byte-for-byte copy of the input.
            Svc.Convert(wav, back, "wav");
            Assert.Equal(File.ReadAllBytes(wav), File.ReadAllBytes(back));
        }
    }
}
