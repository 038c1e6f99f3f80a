using System.ServiceModel;
using System.Threading.Tasks;

namespace XMLWcfService
{
    // NOTE: You can use the "Rename" command on the "Refactor" menu to change the interface name "IXMLService" in both code and config file together.
    [ServiceContract]
    public interface IXMLService
    {
        /// <summary>
        /// Parameter names become message element names, so renaming any of them breaks clients
        /// built against this contract.
        /// </summary>
        [OperationContract]
        Task<string> StartWriting(int samplerate, string format, int channels, string filespec,string ID,int limit,string portno,string taskname,int taskid,string fileGuid);
    }
}
