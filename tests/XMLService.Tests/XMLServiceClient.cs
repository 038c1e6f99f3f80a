/*
 * WCF client for the XML service's single `StartWriting` operation. `ClientBase` builds the
 * channel from the binding and address passed to the constructor, so no client configuration
 * section is needed. Each call goes straight to that channel and blocks until the reply or a
 * fault.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace XMLService.Tests
{
    // Client of 012's XMLService.svc, as svcutil makes it from the service's WSDL.
    [ServiceContract(ConfigurationName = "IXMLService")]
    public interface IXMLService
    {
        /// <summary>
        /// The action names must match the ones the service dispatches on, or the call fails.
        /// </summary>
        [OperationContract(Action = "http://tempuri.org/IXMLService/StartWriting", ReplyAction = "http://tempuri.org/IXMLService/StartWritingResponse")]
        string StartWriting(int samplerate, string format, int channels, string filespec, string ID, int limit, string portno, string taskname, int taskid, string fileGuid);
    }

    public class XMLServiceClient : ClientBase<IXMLService>, IXMLService
    {
        public XMLServiceClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) { }

        public string StartWriting(int samplerate, string format, int channels, string filespec, string ID, int limit, string portno, string taskname, int taskid, string fileGuid)
        {
            return Channel.StartWriting(samplerate, format, channels, filespec, ID, limit, portno, taskname, taskid, fileGuid);
        }
    }
}
