using System.CodeDom.Compiler;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading.Tasks;

namespace SideCARMultiChannel.AudioEngine0
{
    [DataContract(Name = "CompositeType", Namespace = "http://schemas.datacontract.org/2004/07/AudioWcfService")]
    public class CompositeType
    {
        [DataMember] public bool BoolValue { get; set; }
        [DataMember] public string StringValue { get; set; }
    }

    [DataContract(Name = "AudioDevices", Namespace = "http://schemas.datacontract.org/2004/07/AudioWcfService", IsReference = true)]
    public class AudioDevices
    {
        [DataMember] public AudioInputDevices[] AudioIN { get; set; }
        [DataMember] public AudioOutputDevices[] AudioOut { get; set; }
    }

    [DataContract(Name = "AudioInputDevices", Namespace = "http://schemas.datacontract.org/2004/07/AudioWcfService")]
    public class AudioInputDevices
    {
        [DataMember] public string Channels { get; set; }
        [DataMember] public string DeviceFriendlyName { get; set; }
        [DataMember] public string FriendlyName { get; set; }
        [DataMember] public string ID { get; set; }
        [DataMember] public string SampleRate { get; set; }
        [DataMember] public string State { get; set; }
    }

    [DataContract(Name = "AudioOutputDevices", Namespace = "http://schemas.datacontract.org/2004/07/AudioWcfService")]
    public class AudioOutputDevices
    {
        [DataMember] public string Channels { get; set; }
        [DataMember] public string DeviceFriendlyName { get; set; }
        [DataMember] public string FriendlyName { get; set; }
        [DataMember] public string ID { get; set; }
        [DataMember] public string SampleRate { get; set; }
        [DataMember] public string State { get; set; }
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public partial class AudioServiceClient : ClientBase<IAudioService>, IAudioService
    {
        public AudioServiceClient() { }
        public AudioServiceClient(string endpointConfigurationName) : base(endpointConfigurationName) { }

        public string GetData(int value) => Channel.GetData(value);
        public Task<string> GetDataAsync(int value) => Channel.GetDataAsync(value);
        public CompositeType GetDataUsingDataContract(CompositeType composite) => Channel.GetDataUsingDataContract(composite);
        public Task<CompositeType> GetDataUsingDataContractAsync(CompositeType composite) => Channel.GetDataUsingDataContractAsync(composite);
        public AudioDevices GetAllAudioDevices() => Channel.GetAllAudioDevices();
        public Task<AudioDevices> GetAllAudioDevicesAsync() => Channel.GetAllAudioDevicesAsync();
        public string StartRecording(int samplerate, string format, int channels, string filespec, string Product_GUID, int limit) => Channel.StartRecording(samplerate, format, channels, filespec, Product_GUID, limit);
        public Task<string> StartRecordingAsync(int samplerate, string format, int channels, string filespec, string Product_GUID, int limit) => Channel.StartRecordingAsync(samplerate, format, channels, filespec, Product_GUID, limit);
        public string Play(string filespec, string Product_GUID, int StartOffset, int EndOffset) => Channel.Play(filespec, Product_GUID, StartOffset, EndOffset);
        public Task<string> PlayAsync(string filespec, string Product_GUID, int StartOffset, int EndOffset) => Channel.PlayAsync(filespec, Product_GUID, StartOffset, EndOffset);
        public void Stop(string Product_GUID) => Channel.Stop(Product_GUID);
        public Task StopAsync(string Product_GUID) => Channel.StopAsync(Product_GUID);
        public void Pause(string Product_GUID) => Channel.Pause(Product_GUID);
        public Task PauseAsync(string Product_GUID) => Channel.PauseAsync(Product_GUID);
        public void Convert(string Filespec_In, string Filespec_Out, string format) => Channel.Convert(Filespec_In, Filespec_Out, format);
        public Task ConvertAsync(string Filespec_In, string Filespec_Out, string format) => Channel.ConvertAsync(Filespec_In, Filespec_Out, format);
    }
}
