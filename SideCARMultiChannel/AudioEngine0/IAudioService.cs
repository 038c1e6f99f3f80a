using System.CodeDom.Compiler;
using System.ServiceModel;
namespace SideCARMultiChannel.AudioEngine0
{
    [ServiceContract(ConfigurationName = "AudioEngine0.IAudioService")]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public interface IAudioService
    {
        [OperationContract(Action = "http://tempuri.org/IAudioService/GetData", ReplyAction = "http://tempuri.org/IAudioService/GetDataResponse")]
        string GetData(int value);
        [OperationContract(Action = "http://tempuri.org/IAudioService/GetData", ReplyAction = "http://tempuri.org/IAudioService/GetDataResponse")]
        System.Threading.Tasks.Task<string> GetDataAsync(int value);
        [OperationContract(Action = "http://tempuri.org/IAudioService/GetDataUsingDataContract", ReplyAction = "http://tempuri.org/IAudioService/GetDataUsingDataContractResponse")]
        CompositeType GetDataUsingDataContract(CompositeType composite);
        [OperationContract(Action = "http://tempuri.org/IAudioService/GetDataUsingDataContract", ReplyAction = "http://tempuri.org/IAudioService/GetDataUsingDataContractResponse")]
        System.Threading.Tasks.Task<CompositeType> GetDataUsingDataContractAsync(CompositeType composite);
        [OperationContract(Action = "http://tempuri.org/IAudioService/GetAllAudioDevices", ReplyAction = "http://tempuri.org/IAudioService/GetAllAudioDevicesResponse")]
        AudioDevices GetAllAudioDevices();
        [OperationContract(Action = "http://tempuri.org/IAudioService/GetAllAudioDevices", ReplyAction = "http://tempuri.org/IAudioService/GetAllAudioDevicesResponse")]
        System.Threading.Tasks.Task<AudioDevices> GetAllAudioDevicesAsync();
        [OperationContract(Action = "http://tempuri.org/IAudioService/StartRecording", ReplyAction = "http://tempuri.org/IAudioService/StartRecordingResponse")]
        string StartRecording(int samplerate, string format, int channels, string filespec, string Product_GUID, int limit);
        [OperationContract(Action = "http://tempuri.org/IAudioService/StartRecording", ReplyAction = "http://tempuri.org/IAudioService/StartRecordingResponse")]
        System.Threading.Tasks.Task<string> StartRecordingAsync(int samplerate, string format, int channels, string filespec, string Product_GUID, int limit);
        [OperationContract(Action = "http://tempuri.org/IAudioService/Play", ReplyAction = "http://tempuri.org/IAudioService/PlayResponse")]
        string Play(string filespec, string Product_GUID, int StartOffset, int EndOffset);
        [OperationContract(Action = "http://tempuri.org/IAudioService/Play", ReplyAction = "http://tempuri.org/IAudioService/PlayResponse")]
        System.Threading.Tasks.Task<string> PlayAsync(string filespec, string Product_GUID, int StartOffset, int EndOffset);
        [OperationContract(Action = "http://tempuri.org/IAudioService/Stop", ReplyAction = "http://tempuri.org/IAudioService/StopResponse")]
        void Stop(string Product_GUID);
        [OperationContract(Action = "http://tempuri.org/IAudioService/Stop", ReplyAction = "http://tempuri.org/IAudioService/StopResponse")]
        System.Threading.Tasks.Task StopAsync(string Product_GUID);
        [OperationContract(Action = "http://tempuri.org/IAudioService/Pause", ReplyAction = "http://tempuri.org/IAudioService/PauseResponse")]
        void Pause(string Product_GUID);
        [OperationContract(Action = "http://tempuri.org/IAudioService/Pause", ReplyAction = "http://tempuri.org/IAudioService/PauseResponse")]
        System.Threading.Tasks.Task PauseAsync(string Product_GUID);
        [OperationContract(Action = "http://tempuri.org/IAudioService/Convert", ReplyAction = "http://tempuri.org/IAudioService/ConvertResponse")]
        void Convert(string Filespec_In, string Filespec_Out, string format);
        [OperationContract(Action = "http://tempuri.org/IAudioService/Convert", ReplyAction = "http://tempuri.org/IAudioService/ConvertResponse")]
        System.Threading.Tasks.Task ConvertAsync(string Filespec_In, string Filespec_Out, string format);
    }
}
