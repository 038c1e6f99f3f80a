/*
 * Defines the SOAP contract and data contracts through which the tests call the hosted audio
 * service, and a client that opens a BasicHttpBinding channel to a URL it is given. Calls go
 * through the interface returned by the client's Channel. Replies are deserialized into the data
 * contract classes, whose namespaces must match the ones the service writes, or their members stay
 * unset.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace AudioSuite.Tests.AudioEngine
{
    // The client of the hosted AudioWcfService as svcutil makes it from AudioService.svc?wsdl.
    [ServiceContract(Namespace = "http://tempuri.org/", Name = "IAudioService")]
    public interface IAudioService
    {
        [OperationContract] string GetData(int value);
        [OperationContract] CompositeType GetDataUsingDataContract(CompositeType composite);
        [OperationContract] AudioDevices GetAllAudioDevices();
        /// <summary>
        /// Returns a status string; the tests expect "Recording" from it.
        /// </summary>
        [OperationContract] string StartRecordings(int samplerate, string format, int channels, string filespec, string Product_GUID, int limit, string fileGuid);
        /// <summary>
        /// Takes the same parameters as StartRecordings, but its reply maps to TaskOfstring, which
        /// has no members, so the tests ignore it.
        /// </summary>
        [OperationContract] TaskOfstring StartRecording(int samplerate, string format, int channels, string filespec, string Product_GUID, int limit, string fileGuid);
        [OperationContract] string Play(string filespec, string Product_GUID, int StartOffset, int EndOffset);
        [OperationContract] void Stop(string Product_GUID);
        [OperationContract] void Pause(string Product_GUID);
        [OperationContract] void Convert(string Filespec_In, string Filespec_Out, string format);
    }

    public class AudioServiceClient : ClientBase<IAudioService>
    {
        public AudioServiceClient(string url) : base(new BasicHttpBinding(), new EndpointAddress(url)) { }
        /// <summary>
        /// Re-exposes the protected ClientBase channel so the tests can call the contract directly.
        /// </summary>
        public new IAudioService Channel => base.Channel;
    }

    [DataContract(Namespace = Ns)]
    public class CompositeType
    {
        public const string Ns = "http://schemas.datacontract.org/2004/07/AudioWcfService";
        [DataMember] public bool BoolValue { get; set; }
        [DataMember] public string StringValue { get; set; }
    }

    /// <summary>
    /// IsReference makes the serializer read and write object-reference ids on this type.
    /// </summary>
    [DataContract(Namespace = CompositeType.Ns, IsReference = true)]
    public class AudioDevices
    {
        [DataMember] public AudioInputDevices[] AudioIN { get; set; }
        [DataMember] public AudioOutputDevices[] AudioOut { get; set; }
    }

    [DataContract(Namespace = CompositeType.Ns)]
    public class AudioInputDevices
    {
        [DataMember] public string ID { get; set; }
        [DataMember] public string FriendlyName { get; set; }
        [DataMember] public string DeviceFriendlyName { get; set; }
        [DataMember] public string State { get; set; }
        /// <summary>
        /// Numbers arrive as strings; the tests parse SampleRate and Channels with int.Parse.
        /// </summary>
        [DataMember] public string SampleRate { get; set; }
        [DataMember] public string Channels { get; set; }
    }

    [DataContract(Namespace = CompositeType.Ns)]
    public class AudioOutputDevices
    {
        [DataMember] public string ID { get; set; }
        [DataMember] public string FriendlyName { get; set; }
        [DataMember] public string DeviceFriendlyName { get; set; }
        [DataMember] public string State { get; set; }
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/System.Threading.Tasks")]
    public class TaskOfstring { }
}
