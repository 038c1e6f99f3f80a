// Stand-in for NAudio.CoreAudioApi (NAudio.Wasapi, Windows Core Audio): MMDeviceEnumerator, MMDevice,
// DataFlow, DeviceState and AudioClient.MixFormat over the fixed set of stand-in devices in StandInDevices.
using System.Collections.Generic;
using System.Linq;
using NAudio.Wave;

namespace NAudio.CoreAudioApi
{
    public enum DataFlow { Render, Capture, All }

    [System.Flags]
    public enum DeviceState { Active = 1, Disabled = 2, NotPresent = 4, Unplugged = 8, All = 15 }

    public class AudioClient
    {
        public WaveFormat MixFormat { get; internal set; }
    }

    public class MMDevice
    {
        public string ID { get; internal set; }
        public string FriendlyName { get; internal set; }
        public string DeviceFriendlyName { get; internal set; }
        public DeviceState State { get; internal set; }
        public DataFlow DataFlow { get; internal set; }
        public AudioClient AudioClient { get; internal set; }
    }

    public class MMDeviceEnumerator
    {
        public IEnumerable<MMDevice> EnumerateAudioEndPoints(DataFlow dataFlow, DeviceState stateMask)
        {
            return StandInDevices.All.Where(d => (dataFlow == DataFlow.All || d.DataFlow == dataFlow) && (d.State & stateMask) != 0).ToList();
        }
    }

    /// <summary>The machine's sound hardware: two capture and two render endpoints, in the order WaveIn/WaveOut number them.</summary>
    internal static class StandInDevices
    {
        internal static readonly MMDevice[] All =
        {
            Device(DataFlow.Capture, "Microphone (Stand-in USB Audio)", "Stand-in USB Audio", "6f1c2d10-8a41-4b2e-9c3a-0d5e7f901101", 48000, 2),
            Device(DataFlow.Capture, "Line In (Stand-in Multichannel Interface)", "Stand-in Multichannel Interface", "6f1c2d10-8a41-4b2e-9c3a-0d5e7f901102", 44100, 2),
            Device(DataFlow.Render, "Speakers (Stand-in USB Audio)", "Stand-in USB Audio", "6f1c2d10-8a41-4b2e-9c3a-0d5e7f902201", 48000, 2),
            Device(DataFlow.Render, "Headphones (Stand-in Multichannel Interface)", "Stand-in Multichannel Interface", "6f1c2d10-8a41-4b2e-9c3a-0d5e7f902202", 44100, 2),
        };

        internal static MMDevice[] Of(DataFlow flow) => All.Where(d => d.DataFlow == flow).ToArray();

        /// <summary>Like the driver's product name: the friendly name cut to 31 characters.</summary>
        internal static string ProductName(MMDevice d) => d.FriendlyName.Length > 31 ? d.FriendlyName.Substring(0, 31) : d.FriendlyName;

        /// <summary>
        /// MixFormat here is a plain IEEE float WaveFormat, while Windows usually reports the
        /// shared-mode mix format as WAVE_FORMAT_EXTENSIBLE, so a check of Encoding against
        /// IeeeFloat can pass here and fail there.
        /// </summary>
        static MMDevice Device(DataFlow flow, string name, string deviceName, string guid, int rate, int channels) => new MMDevice
        {
            ID = (flow == DataFlow.Render ? "{0.0.0.00000000}." : "{0.0.1.00000000}.") + "{" + guid + "}",
            FriendlyName = name,
            DeviceFriendlyName = deviceName,
            State = DeviceState.Active,
            DataFlow = flow,
            AudioClient = new AudioClient { MixFormat = WaveFormat.CreateIeeeFloatWaveFormat(rate, channels) }
        };
    }
}
