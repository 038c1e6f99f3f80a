// Stand-in for AWSSDK.Lambda's AmazonLambdaClient, InvokeRequest, InvokeResponse and LogType.
// The only function the suite invokes is the vendor's licence and billing server, which cannot
// be had: the licence call (Event 0, CheckLicense) is always refused and the billing call
// (Event 1, AddUnit) is answered unpaid, both as a function error the way Lambda reports one.
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Amazon.Lambda
{
    public class LogType
    {
        public static readonly LogType None = new LogType("None");
        public static readonly LogType Tail = new LogType("Tail");
        public string Value { get; }
        public LogType(string value) { Value = value; }
        public override string ToString() { return Value; }
    }

    public class AmazonLambdaClient
    {
        public RegionEndpoint Region { get; }

        public AmazonLambdaClient(RegionEndpoint region) { Region = region; }

        public Model.InvokeResponse Invoke(Model.InvokeRequest request)
        {
            var evt = JObject.Parse(request.Payload ?? "{}").Value<int?>("Event");
            string error = evt == 1
                ? "Unpaid: no billing account for this client; the unit was not recorded."
                : "Licence refused: the licence server grants no licence here.";
            string body = JsonConvert.SerializeObject(new { errorMessage = error, errorType = evt == 1 ? "Unpaid" : "LicenceRefused" });
            return new Model.InvokeResponse
            {
                StatusCode = 200,
                FunctionError = "Unhandled",
                LogResult = request.LogType == LogType.Tail ? System.Convert.ToBase64String(Encoding.UTF8.GetBytes(error)) : null,
                Payload = new MemoryStream(Encoding.UTF8.GetBytes(body))
            };
        }
    }
}

namespace Amazon.Lambda.Model
{
    public class InvokeRequest
    {
        public string FunctionName { get; set; }
        public LogType LogType { get; set; }
        public string Payload { get; set; }
    }

    public class InvokeResponse
    {
        public string FunctionError { get; set; }
        public string LogResult { get; set; }
        public MemoryStream Payload { get; set; }
        public int StatusCode { get; set; }
    }
}
