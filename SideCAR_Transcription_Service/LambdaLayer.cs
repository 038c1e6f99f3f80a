/*
 * Talks to a license Lambda function whose name comes from application settings. LicenseCheck
 * fetches this client's license record into static fields, AddUnit reports usage, and RetVal
 * returns a field only when the machine GUID matches the stored one. Both calls send a serialized
 * CheckLicEvent and wait for the reply, and neither catches errors. AppendLog writes timestamped
 * lines to a daily log file under the application folder.
 */
using System;
using Amazon;
using Amazon.Lambda;
using Amazon.Lambda.Model;
using Newtonsoft.Json;
using Microsoft.Win32;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Data.SqlClient;
using Amazon.Runtime;
using Amazon.Runtime.CredentialManagement;
using System.IO;
using SideCAR_Transcription_Service;

namespace SideCAR_Transcription_Service
{
    /// <summary>
    /// Event payload sent to the Lambda function. A license check sets only Event and ClientId, so
    /// the other properties keep their default values.
    /// </summary>
    public class CheckLicEvent
    {
        public EventType Event { get; set; }
        public string ClientId { get; set; }
        public DateTime DateTime { get; set; }
        public string FeatureType { get; set; }
        public decimal Unit { get; set; }
    }
    public class LambdaLayer
    {
        public static string ClientID = SideCAR_Transcription_Service.Properties.Settings.Default.ClientID;
        public static string CheckSum;
        public static string Channels;
        public static string StoredGUID;
        public static string MachineGUID;
        public static string Expiration;
        public static string Demo;
        public static string SerialNo;

        public static void LicenseCheck()
        {
            // Same registry read as in CloudLicenseCheck; a missing Cryptography key throws here.
            MachineGUID = (string)Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\Cryptography").GetValue("MachineGuid");
            var client = new AmazonLambdaClient(Amazon.RegionEndpoint.USEast1);
            var jsonevent = JsonConvert.SerializeObject(new CheckLicEvent()
            {
                Event = EventType.CheckLicense,
                ClientId = ClientID
            });

            var request = new Amazon.Lambda.Model.InvokeRequest
            {
                FunctionName = SideCAR_Transcription_Service.Properties.Settings.Default.awslambdafunctionname,
                LogType = LogType.Tail,
                Payload = jsonevent
            };

            var response = client.Invoke(request);
            var result = response.FunctionError;
            var logresult = response.LogResult;
            var payload = response.Payload;
            var Status = response.StatusCode;
            // The whole reply payload is decoded as UTF-8 JSON text.
            var returnData = Encoding.UTF8.GetString(payload.ToArray());

            // Parsing twice accepts either a JSON array or a JSON string that holds an array.
            // DeserializeObject turns the string case into plain text and the array case into an
            // array whose ToString gives its JSON back, so JArray.Parse sees array text either
            // way.
            var payloadData = JsonConvert.DeserializeObject(returnData);

            JArray jarray = JArray.Parse(payloadData.ToString());


            // Only the first array element is read. An empty array or a missing key gives null,
            // and the ToString call then throws out of LicenseCheck.
            CheckSum = jarray.First["CheckSum"].ToString();
            Channels = jarray.First["Channels"].ToString();
            StoredGUID = jarray.First["MachineGUID"].ToString();
            Expiration = jarray.First["Expiration"].ToString();
            Demo = jarray.First["Demo"].ToString();
            SerialNo = jarray.First["Serial"].ToString();

            AppendLog("Check Sum " + CheckSum);
            AppendLog("Channels " + Channels);
            AppendLog("Stored GUID " + StoredGUID);
            AppendLog("Exp " + Expiration);
            AppendLog("Demo " + Demo);
            AppendLog("Serial No " + SerialNo);

            AppendLog("Machine GUID " + MachineGUID);
            AppendLog("Lambda function name " + SideCAR_Transcription_Service.Properties.Settings.Default.awslambdafunctionname);
        }
        /// <summary>
        /// Sends an AddUnit event stamped with local time and waits for the function. The reply is
        /// not read, and the time printed is taken after the call rather than the one that was
        /// sent.
        /// </summary>
        public static void AddUnit(String featureType, decimal units)
        {
            var client = new AmazonLambdaClient(Amazon.RegionEndpoint.USEast1);

            var jsonevent = JsonConvert.SerializeObject(new CheckLicEvent()
            {
                Event = EventType.AddUnit,
                ClientId = ClientID,
                DateTime = DateTime.Now,
                FeatureType = featureType,
                Unit = units

            });


            var request = new Amazon.Lambda.Model.InvokeRequest
            {
                FunctionName = SideCAR_Transcription_Service.Properties.Settings.Default.awslambdafunctionname,
                LogType = LogType.Tail,
                Payload = jsonevent
            };

            var response = client.Invoke(request);
            var result = response.FunctionError;
            var logresult = response.LogResult;
            var payload = response.Payload;
            var Status = response.StatusCode;



            DateTime dt = DateTime.Now;
            string format = "MM-dd-yyyy HH:mm:ss";

            Console.WriteLine("Add Unit updated to: " + dt.ToString(format));
        }


        #region - Delivering Information to csharp file -
        /// <summary>
        /// Same gate as CloudLicenseCheck.RetVal, applied to the fields LicenseCheck fills. Before
        /// LicenseCheck both GUIDs are null, so the null field comes back instead of the message.
        /// </summary>
        public static string RetVal(string val)
        {
            if (StoredGUID == MachineGUID && val == "Channels-CheckSum")
            {

                return Channels + "-" + CheckSum;
            }
            if (StoredGUID == MachineGUID && val == "Channels")
            {
                return Channels;
            }
            if (StoredGUID == MachineGUID && val == "CheckSum")
            {
                return CheckSum;
            }

            if (StoredGUID == MachineGUID && val == "Expiration")
            {

                return Expiration;
            }
            if (StoredGUID == MachineGUID && val == "Demo")
            {

                return Demo;
            }
            if (StoredGUID == MachineGUID && val == "StoredGUID")
            {
                return StoredGUID;
            }
            return "Product not licensed or license expired.";
        }
        #endregion

        /// <summary>
        /// Each step catches its own errors and prints only the message to the console, so a
        /// logging failure does not reach the caller. A failed folder creation still lets the
        /// append be attempted.
        /// </summary>
        public static void AppendLog(String Log)
        {

            try
            {
                Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + @"\Logs\");

            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
            }

            try
            {
                // One file per day, named by month, day and year; AppendText creates the file if
                // it is absent. Line times use a 12-hour clock with no AM/PM marker.
                StreamWriter transcriptionLogger = System.IO.File.AppendText(AppDomain.CurrentDomain.BaseDirectory + @"\Logs\" + DateTime.Now.ToString("MMddyyyy") + ".log");
                transcriptionLogger.WriteLine(DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss") + " :: " + Log);
                transcriptionLogger.Close();
                transcriptionLogger.Dispose();
            }
            catch (Exception exception)
            {

                Console.WriteLine(exception.Message);
            }

        }
    }
}
