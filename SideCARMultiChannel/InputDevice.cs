namespace SideCAR.Business.Data.Audio
{
    /// <summary>An input device as the recording service reports it.</summary>
    public class InputDevice
    {
        public string ID { get; set; }
        public string FriendlyName { get; set; }
        public string DeviceFriendlyName { get; set; }
        public string State { get; set; }
        public string SampleRate { get; set; }
        public string Channels { get; set; }
    }
}
