/*
 * Declares the WCF contract for the audio service and the data contracts it returns.
 * GetAllAudioDevices and StartRecordings can also be called as plain HTTP GETs that return XML,
 * with arguments taken from the UriTemplate query string. The ID values in AudioDevices are what
 * the recording and playback operations take as their device argument.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading.Tasks;

namespace AudioWcfService
{
    [ServiceContract]
    public interface IAudioService
    {
        [OperationContract]
        string GetData(int value);

        [OperationContract]
        CompositeType GetDataUsingDataContract(CompositeType composite);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Xml, UriTemplate = "GetAllAudioDevices")]
        AudioDevices GetAllAudioDevices();

        /// <summary>
        /// Query parameters bind by name to these contract parameters, so Product_GUID here arrives
        /// in AudioService.StartRecordings as its ID argument, e.g.
        /// Record?samplerate=44100&amp;format=mp3&amp;channels=2 with the remaining parameters.
        /// </summary>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Xml, UriTemplate = "Record?samplerate={samplerate}&format={format}&channels={channels}&filespec={filespec}&Product_GUID={Product_GUID}&limit={limit}&fileGuid={fileGuid}")]
        string StartRecordings(int samplerate, string format, int channels, string filespec, string Product_GUID, int limit, string fileGuid);

        /// <summary>
        /// Task-returning, so WCF handles it as an asynchronous operation; it has no web GET
        /// mapping.
        /// </summary>
        [OperationContract]
        Task<string> StartRecording(int samplerate, string format, int channels, string filespec, string Product_GUID, int limit, string fileGuid);

        /// <summary>
        /// Product_GUID must be an output ID from GetAllAudioDevices; offsets are in seconds.
        /// </summary>
        [OperationContract]
        string Play(string filespec, string Product_GUID, int StartOffset, int EndOffset);

        [OperationContract]
        void Stop(string Product_GUID);

        [OperationContract]
        void Pause(string Product_GUID);

        [OperationContract]
        void Convert(string Filespec_In, string Filespec_Out, string format);
    }

    // Use a data contract as illustrated in the sample below to add composite types to service operations.
    [DataContract]
    public class CompositeType
    {
        /// <summary>
        /// The DataContractSerializer does not run field initializers when deserializing, so these
        /// defaults apply only to instances built in code.
        /// </summary>
        bool boolValue = true;
        string stringValue = "Hello ";

        [DataMember]
        public bool BoolValue
        {
            get { return boolValue; }
            set { boolValue = value; }
        }

        [DataMember]
        public string StringValue
        {
            get { return stringValue; }
            set { stringValue = value; }
        }
    }

    /// <summary>
    /// IsReference makes the serializer keep object identity, writing id and ref attributes instead
    /// of repeating shared objects.
    /// </summary>
    [DataContract(IsReference = true)]
    public class AudioDevices
    {
        [DataMember]
        public List<AudioInputDevices> AudioIN { get; set; }

        [DataMember]
        public List<AudioOutputDevices> AudioOut { get; set; }
    }

    [DataContract]
    public class AudioInputDevices
    {
        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public string FriendlyName { get; set; }

        [DataMember]
        public string DeviceFriendlyName { get; set; }

        [DataMember]
        public string State { get; set; }

        [DataMember]
        public string SampleRate { get; set; }

        [DataMember]
        public string Channels { get; set; }
    }

    /// <summary>
    /// GetAllAudioDevices fills only ID, the names and State for outputs, so SampleRate and
    /// Channels stay null there.
    /// </summary>
    [DataContract]
    public class AudioOutputDevices
    {
        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public string FriendlyName { get; set; }

        [DataMember]
        public string DeviceFriendlyName { get; set; }

        [DataMember]
        public string State { get; set; }

        [DataMember]
        public string SampleRate { get; set; }

        [DataMember]
        public string Channels { get; set; }
    }
}
