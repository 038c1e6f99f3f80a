// Stand-in for NAudio.Wave's WaveOut, WaveOutCapabilities and WaveOutEvent (NAudio.WinMM, Windows waveOut API).
// The render devices are the stand-in endpoints of NAudio.CoreAudioApi. There is no loudspeaker: a playing
// WaveOutEvent reads its provider in real time and drops the audio; Pause holds it, Play resumes, Stop ends it,
// and the end of the provider stops it and raises PlaybackStopped.
using System;
using System.Diagnostics;
using System.Threading;
using NAudio.CoreAudioApi;

namespace NAudio.Wave
{
    public struct WaveOutCapabilities
    {
        public string ProductName { get; internal set; }
        public Guid ProductGuid { get; internal set; }
        public int Channels { get; internal set; }
    }

    public static class WaveOut
    {
        public static int DeviceCount => StandInDevices.Of(DataFlow.Render).Length;

        public static WaveOutCapabilities GetCapabilities(int devNumber)
        {
            var d = StandInDevices.Of(DataFlow.Render)[devNumber];
            return new WaveOutCapabilities
            {
                ProductName = StandInDevices.ProductName(d),
                ProductGuid = new Guid(d.ID.Substring(d.ID.LastIndexOf('{'))),
                Channels = d.AudioClient.MixFormat.Channels
            };
        }
    }

    public class WaveOutEvent : IWavePlayer
    {
        readonly object sync = new object();
        IWaveProvider provider;
        Thread thread;

        public int DeviceNumber { get; set; }
        public int DesiredLatency { get; set; } = 300;
        /// <summary>
        /// Volume is only stored here, with no range check and no effect; NAudio's WaveOutEvent
        /// sets the waveOut device volume and throws ArgumentOutOfRangeException outside 0 to 1.
        /// </summary>
        public float Volume { get; set; } = 1f;
        public PlaybackState PlaybackState { get; private set; }
        public WaveFormat OutputWaveFormat => provider?.WaveFormat;
        public event EventHandler<StoppedEventArgs> PlaybackStopped;

        public void Init(IWaveProvider waveProvider)
        {
            if (DeviceNumber < 0 || DeviceNumber >= WaveOut.DeviceCount) throw new ArgumentException("BadDeviceId calling waveOutOpen");
            provider = waveProvider;
        }

        public void Play()
        {
            if (provider == null) throw new InvalidOperationException("Must call Init first");
            lock (sync)
            {
                if (PlaybackState == PlaybackState.Playing) return;
                PlaybackState = PlaybackState.Playing;
                if (thread == null)
                {
                    thread = new Thread(Render) { IsBackground = true, Name = "WaveOutEvent" };
                    thread.Start();
                }
            }
        }

        public void Pause()
        {
            lock (sync) if (PlaybackState == PlaybackState.Playing) PlaybackState = PlaybackState.Paused;
        }

        public void Stop()
        {
            lock (sync) PlaybackState = PlaybackState.Stopped;
        }

        void Render()
        {
            Exception error = null;
            try
            {
                var format = provider.WaveFormat;
                var clock = Stopwatch.StartNew();
                double played = 0;
                while (PlaybackState != PlaybackState.Stopped)
                {
                    Thread.Sleep(50);
                    if (PlaybackState == PlaybackState.Paused) { clock.Restart(); played = 0; continue; }
                    double due = clock.Elapsed.TotalSeconds;
                    int bytes = (int)((due - played) * format.SampleRate) * format.BlockAlign;
                    if (bytes == 0) continue;
                    played += bytes / (double)format.AverageBytesPerSecond;
                    if (provider.Read(new byte[bytes], 0, bytes) == 0) break;
                }
            }
            catch (Exception ex) { error = ex; }
            lock (sync) { PlaybackState = PlaybackState.Stopped; thread = null; }
            // Raised on the render thread here, whereas NAudio's WaveOutEvent posts
            // PlaybackStopped to the SynchronizationContext it captured when it was created, if
            // there was one.
            PlaybackStopped?.Invoke(this, new StoppedEventArgs(error));
        }

        public void Dispose() => Stop();
    }
}
