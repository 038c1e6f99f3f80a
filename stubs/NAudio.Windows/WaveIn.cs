// Stand-in for NAudio.Wave's WaveIn, WaveInCapabilities and WaveInEvent (NAudio.WinMM, Windows waveIn API).
// The capture devices are the stand-in endpoints of NAudio.CoreAudioApi; each delivers a quiet test tone
// (440 Hz for device 0, 880 Hz for device 1) in the requested WaveFormat, in real time, through DataAvailable
// until StopRecording, then raises RecordingStopped.
using System;
using System.Diagnostics;
using System.Threading;
using NAudio.CoreAudioApi;
using NAudio.Wave.SampleProviders;

namespace NAudio.Wave
{
    public struct WaveInCapabilities
    {
        public string ProductName { get; internal set; }
        public int Channels { get; internal set; }
    }

    public static class WaveIn
    {
        public static int DeviceCount => StandInDevices.Of(DataFlow.Capture).Length;

        public static WaveInCapabilities GetCapabilities(int devNumber)
        {
            var d = StandInDevices.Of(DataFlow.Capture)[devNumber];
            return new WaveInCapabilities { ProductName = StandInDevices.ProductName(d), Channels = d.AudioClient.MixFormat.Channels };
        }
    }

    public class WaveInEvent : IWaveIn
    {
        volatile bool recording;

        public int DeviceNumber { get; set; }
        public int BufferMilliseconds { get; set; } = 100;
        public WaveFormat WaveFormat { get; set; } = new WaveFormat(8000, 16, 1);

        public event EventHandler<WaveInEventArgs> DataAvailable;
        public event EventHandler<StoppedEventArgs> RecordingStopped;

        public void StartRecording()
        {
            if (recording) throw new InvalidOperationException("Already recording");
            if (DeviceNumber < 0 || DeviceNumber >= WaveIn.DeviceCount) throw new ArgumentException("BadDeviceId calling waveInOpen");
            var tone = new SignalGenerator(WaveFormat.SampleRate, WaveFormat.Channels) { Frequency = 440 * (DeviceNumber + 1), Gain = 0.25 };
            IWaveProvider source = WaveFormat.Encoding == WaveFormatEncoding.IeeeFloat ? new SampleToWaveProvider(tone)
                : WaveFormat.BitsPerSample == 24 ? new SampleToWaveProvider24(tone) : (IWaveProvider)new SampleToWaveProvider16(tone);
            recording = true;
            new Thread(() => Capture(source)) { IsBackground = true, Name = "WaveInEvent" }.Start();
        }

        void Capture(IWaveProvider source)
        {
            Exception error = null;
            try
            {
                var clock = Stopwatch.StartNew();
                long delivered = 0;
                bool last = false;
                while (!last)
                {
                    Thread.Sleep(BufferMilliseconds);
                    last = !recording;
                    // Each buffer holds all frames due since the last one, so its size follows
                    // timing, and one more buffer is raised after StopRecording. NAudio's
                    // WaveInEvent fills fixed buffers of BufferMilliseconds each, for example 1600
                    // bytes at the 8000 Hz 16-bit mono default.
                    long due = (long)(clock.Elapsed.TotalSeconds * WaveFormat.SampleRate);
                    var buffer = new byte[(due - delivered) * WaveFormat.BlockAlign];
                    int n = source.Read(buffer, 0, buffer.Length);
                    delivered = due;
                    DataAvailable?.Invoke(this, new WaveInEventArgs(buffer, n));
                }
            }
            catch (Exception ex) { error = ex; }
            recording = false;
            RecordingStopped?.Invoke(this, new StoppedEventArgs(error));
        }

        public void StopRecording() => recording = false;

        public void Dispose() => recording = false;
    }
}
