/*
 * Wraps the AWS calls the service makes: a multipart upload of a local file to S3, reading an S3
 * object as text, starting and polling a Transcribe job, and Comprehend language, entity, key
 * phrase and sentiment detection. Each method builds its own client on every call. The only shared
 * state is a base URI used to resolve relative file names. Most methods catch and log AWS errors
 * and hand back an empty string, an empty list or null instead of throwing, apart from steps
 * placed outside a try block. Before the batch Comprehend calls, long texts are cut at spaces by
 * the string extension into pieces near 2250 characters.
 */
using Amazon;
using Amazon.Comprehend;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using Amazon.TranscribeService;
using Amazon.TranscribeService.Model;
using Newtonsoft.Json;
using SideCAR_Transcription_Service;
using System;
using System.Collections.Generic;
    using System.IO;
using System.Linq;
using System.Threading;

namespace AWSComprehend
{
    public static class stringExtensions
    {
      
        /// <summary>
        /// Splits text at spaces into pieces whose lengths come as near as possible to length, and
        /// drops the space at each cut. It scans spaces left to right and keeps the one nearest the
        /// target. On the first space that is no nearer, it cuts at the kept one and rescans from
        /// just after it. Pieces are chosen by nearness, not capped, so one can run longer than
        /// length, and text without spaces comes back whole. Null or empty input yields nothing.
        /// Example with length 4: "aa bb cc dd" gives "aa bb" (5 characters beats 2), then "cc",
        /// then "dd".
        /// </summary>
        public static IEnumerable<string> EnumByNearestSpace(this string value, int length)
        {
            // Checking if given string is null or empty
            if (string.IsNullOrEmpty(value))
                yield break;

            // distance is how far the kept cut lies from the target, and bestSplit of -1 means no
            // cut has been kept since lastSplit.
            int distance = Int32.MaxValue;
            int bestSplit = -1;

            // Start index of the piece being built; each cut moves it just past the dropped space.
            int lastSplit = 0;
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == ' ')
                {
                    int currLength = i - lastSplit;
                    // Absolute difference, so a space 2 characters in with target 4 and a space 6
                    // characters in both score 2.
                    int currDistance = (currLength - length) > 0 ? (currLength - length) : (length - currLength);
                    // Ties fall to the else branch, so of two equally near spaces the earlier one
                    // is where the cut happens.
                    if (bestSplit < 0 || currDistance < distance)
                    {
                        bestSplit = i;
                        distance = currDistance;
                    }
                    else
                    {
                        // the last split found was better, return it now
                        yield return value.Substring(lastSplit, bestSplit - lastSplit);

                        // assign the "remaining string" to the "string to check"
                        i = bestSplit;

                        // store the last split
                        lastSplit = i + 1;

                        // reset the scores
                        bestSplit = -1;
                        // After this reset, the loop's i++ resumes at bestSplit + 1, so the space
                        // that triggered the cut is weighed again as a candidate for the new
                        // piece.
                        distance = Int32.MaxValue;
                    }

                }
            }

            

            // Return last split index
            if (lastSplit < value.Length)
            {
                if(bestSplit >= 0)
                {
                    // After the scan, a kept space splits off one more piece only if its distance
                    // is smaller than the whole remaining length. In the example, distance 2 is
                    // below the 5 characters of "cc dd", so "cc" is cut and "dd" follows.
                    if (distance < (value.Length - lastSplit))
                    {
                     yield return value.Substring(lastSplit, bestSplit - lastSplit);
                    lastSplit = bestSplit + 1;
                    }
                }
                    
                // Whatever follows the last cut is the final piece; when the text has no spaces,
                // this is the whole string.
                if (lastSplit < value.Length)
                    yield return value.Substring(lastSplit);
            }
        }
    }
    class AWSHelper
    {
        /// <summary>
        /// Used only to resolve relative names in GetFileNameFromUrl; only the path part reaches
        /// the result, so the host never shows up in the returned name.
        /// </summary>
        static readonly Uri s3_Base_url = new Uri("https://s3.us-east-2.amazonaws.com/");

        /// <summary>
        /// Returns the last path segment of an absolute URI, or of a relative one resolved against
        /// s3_Base_url. For example, "folder/audio.wav" gives "audio.wav". A Windows path such as
        /// C:\data\audio.wav parses as an absolute file URI and also gives "audio.wav".
        /// </summary>
        public static string GetFileNameFromUrl(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                uri = new Uri(s3_Base_url, url);

            return Path.GetFileName(uri.LocalPath);
        }
        /// <summary>
        /// Uploads a local file as an S3 multipart upload keyed by the bare file name, so files
        /// with the same name in different folders land on the same key. Runs synchronously and
        /// returns the completed object's Location. If a part upload or the completion fails, it
        /// aborts the upload and returns an empty string. Initiation sits before the try and the
        /// abort sits inside the catch, so a failure in either throws to the caller.
        /// </summary>
        public static string UploadFileAsync(string bucketName, string filePath)
        {
            string returnValue = "";
            Service1.AppendLog("Initiating file upload for file: " + filePath.ToString());
            var fileName = GetFileNameFromUrl(filePath);

            IAmazonS3 client = new AmazonS3Client(Amazon.RegionEndpoint.USWest2);
            var initiateRequest = new InitiateMultipartUploadRequest
            {
                BucketName = bucketName,
                Key = fileName
            };

            InitiateMultipartUploadResponse initResponse =
                client.InitiateMultipartUpload(initiateRequest);

            try
            {
                TransferUtility fileTransferUtility = new TransferUtility(client);
                var uploadResponses = new List<UploadPartResponse>();

                // Upload the file in parts
                long contentLength = new FileInfo(filePath).Length;
                // 5 MiB (5,242,880 bytes) per part. A 12 MiB file goes up as three parts at
                // offsets 0, 5 and 10 MiB, and the last part holds the remaining 2 MiB.
                long partSize = 5 * (long)Math.Pow(2, 20);

                long filePosition = 0;

                int partNumber = 1;
                // Part numbers start at 1 and rise by one per part; an empty file uploads no parts
                // before completion is requested.
                while (filePosition < contentLength)
                {

                    var uploadRequest = new UploadPartRequest
                    {
                        BucketName = bucketName,
                        Key = fileName,
                        UploadId = initResponse.UploadId,
                        PartNumber = partNumber,
                        PartSize = partSize,
                        FilePosition = filePosition,
                        FilePath = filePath
                    };

                    // Track upload progress
                    uploadRequest.StreamTransferProgress +=
                        new EventHandler<StreamTransferProgressArgs>(UploadPartProgressEventCallback);

                    // Each part's response is kept because completion needs its ETag.
                    uploadResponses.Add(client.UploadPart(uploadRequest));
                    filePosition += partSize;
                    partNumber++;
                }


                // Complete the upload.
                var completeRequest = new CompleteMultipartUploadRequest
                {
                    BucketName = bucketName,
                    Key = fileName,
                    UploadId = initResponse.UploadId,
                };
                // Completion lists every part's number and ETag so S3 can assemble the object from
                // them.
                completeRequest.AddPartETags(uploadResponses);

                CompleteMultipartUploadResponse completeUploadResponse =
                    client.CompleteMultipartUpload(completeRequest);

                Service1.AppendLog("Uploaded Successfully file: " + filePath.ToString());

                returnValue = completeUploadResponse.Location;

                Service1.AppendLog("S3 URL created as: " + returnValue.ToString());
            }
            catch (Exception exception)
            {
                Service1.AppendLog("An Error has occured while calling AWS S3 API to upload json file.");
                Service1.AppendLog("Exception " + exception.ToString());
                // The abort names the same key and upload ID that were used at initiation.
                AbortMultipartUploadRequest abortMPURequest = new AbortMultipartUploadRequest
                {
                    BucketName = bucketName,
                    Key = fileName,
                    UploadId = initResponse.UploadId
                };
                client.AbortMultipartUpload(abortMPURequest);
                Service1.AppendLog("Upload process aborted");
                returnValue = "";
            }
            return returnValue;
        }
        public static void UploadPartProgressEventCallback(object sender, StreamTransferProgressArgs e)
        {
        }
            /// <summary>
            /// Downloads an object and reads its whole body as text, using StreamReader's default
            /// UTF-8 decoding. On any error it returns an empty string, which a caller cannot tell
            /// apart from an empty object.
            /// </summary>
            public static string ReadS3(string objectKey, string bucketName)
        {
            string result = "";
            try
            {
                var s3Client = new AmazonS3Client(Amazon.RegionEndpoint.USWest2);
                if (s3Client != null)
                {
                    GetObjectRequest request = new GetObjectRequest();
                    request.BucketName = bucketName;
                    request.Key = objectKey;

                    using (GetObjectResponse response = s3Client.GetObject(request))
                    {
                        using (StreamReader reader = new StreamReader(response.ResponseStream))
                        {
                            result = reader.ReadToEnd();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Service1.AppendLog("An Error has occured while calling AWS Transcribe API to downlaod json file.");
                Service1.AppendLog("Exception " + ex.ToString());
            }

            return result;
        }

        /// <summary>
        /// Asks Comprehend for the dominant languages of the first 2000 characters only, so a
        /// 5000-character text is judged by characters 0 to 1999. Returns every language in the
        /// response, or an empty list on any error; null text also gives an empty list, because its
        /// Length throws inside the try.
        /// </summary>
        public static List<Amazon.Comprehend.Model.DominantLanguage> DetectDominent(String text)
        {
            List<Amazon.Comprehend.Model.DominantLanguage> result = new List<Amazon.Comprehend.Model.DominantLanguage>();
            try
            {
                var client = new AmazonComprehendClient(Amazon.RegionEndpoint.USWest2);

                if (text.Length > 2000)
                {
                    text = text.Substring(0, 2000);
                }

                Service1.AppendLog("Calling DetectDominant API");
                var request = new Amazon.Comprehend.Model.DetectDominantLanguageRequest
                {
                  
                    Text = text
                };

                var response = client.DetectDominantLanguage(request);

                foreach (var item in response.Languages)
                {
                    result.Add(item);
                }

                Service1.AppendLog("Done calling DetectDominant API");
            }
            catch (Exception exception)
            {
                Service1.AppendLog("An Error has occured while calling AWS Detect Dominant API.");
                Service1.AppendLog("Exception " + exception.ToString());
            }


            return result;
        }
        /// <summary>
        /// Finds entities by sending the text, or for long text its pieces, in one batch call.
        /// Entities from all results are merged into one flat list, so the piece each one came from
        /// is not kept. Returns an empty list on any error, including null text.
        /// </summary>
        public static List<Amazon.Comprehend.Model.Entity> DetectEntity(String text, String LangCode = "en")
        {
            List<Amazon.Comprehend.Model.Entity> result = new List<Amazon.Comprehend.Model.Entity>();
            try
            {
                var client = new AmazonComprehendClient(Amazon.RegionEndpoint.USWest2);
                List<String> input = new List<string>();

                // Text of exactly 2250 characters goes as one piece; 2251 or more is split at
                // spaces.
                if (text.Length > 2250)
                {
                    input = text.EnumByNearestSpace(2250).ToList<string>();
                }
                else
                {
                    input.Add(text);
                }


                Service1.AppendLog("Calling DetectEntities API");
                var request = new Amazon.Comprehend.Model.BatchDetectEntitiesRequest
                {
                    TextList = input,
                    LanguageCode = LangCode
                };

                var response = client.BatchDetectEntities(request);

                foreach (var item in response.ResultList)
                {
                    foreach (var entity in item.Entities)
                    {
                        result.Add(entity);
                        
                    }
                }

                Service1.AppendLog("Done calling DetectEntities API");
            }
            catch (Exception exception)
            {
                Service1.AppendLog("An Error has occured while calling AWS Detect Entities API.");
                Service1.AppendLog("Exception " + exception.ToString());
            }


            return result;
        }

        

        /// <summary>
        /// Starts a job with a fixed en-US language and blocks until it completes or fails. Returns
        /// the output key of a completed job, and an empty string for a failed job, if the job did
        /// not start as in-progress, or on an error before the job finished.
        /// </summary>
        public static string Transcribe(String s3_url, String MediaFormat, String BuketName)
        {
            String returnValue = "";
            try
            {
                
                // No region is given, so this client takes its region from the SDK's default
                // configuration rather than the fixed US West 2 used by the other clients here.
                var client = new AmazonTranscribeServiceClient();
                if (client != null)
                {
                    
                    // The job name is a number from 10000 to 99998 followed by the current time in
                    // the pattern shown. The same name is used for polling, for deletion and for
                    // the returned output key.
                    var jobRandomName = new Random().Next(10000, 99999).ToString() + DateTime.Now.ToString("ddmmyyyyhhmmsss");
                    var request = new StartTranscriptionJobRequest();
 
                    request.LanguageCode = Amazon.TranscribeService.LanguageCode.EnUS;
                    request.MediaFormat = MediaFormat;
                    request.Media = new Media { MediaFileUri =  s3_url };
                    request.OutputBucketName = BuketName;
                    request.TranscriptionJobName = jobRandomName;

                    var response = client.StartTranscriptionJob(request);

                    if (response.TranscriptionJob.TranscriptionJobStatus == TranscriptionJobStatus.IN_PROGRESS)
                    {
                        while (true)
                        {
                            var requestOfGet = new GetTranscriptionJobRequest();
                            requestOfGet.TranscriptionJobName = jobRandomName;

                            var responseOfGet = client.GetTranscriptionJob(requestOfGet);
                            // The status is compared in upper case; any other status leads to a
                            // sleep and another poll.
                            if (responseOfGet.TranscriptionJob.TranscriptionJobStatus.Value.ToUpper() == "COMPLETED" || responseOfGet.TranscriptionJob.TranscriptionJobStatus.Value.ToUpper() == "FAILED")
                            {

                                // Transcribe writes its output to the output bucket as the job
                                // name plus ".json"; a failed job writes none.
                                returnValue = responseOfGet.TranscriptionJob.TranscriptionJobStatus.Value.ToUpper() == "COMPLETED" ? jobRandomName + ".json" : "";




                                int dataStoragePolicy;
                                // A missing key, a missing value, or a value that is not a DWORD
                                // throws here. The catch then still returns the key set above.
                                using (var baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
                                using (var subKey = baseKey.OpenSubKey(@"SOFTWARE\Summit Technology Group\SideCAR Multichannel"))
                                    dataStoragePolicy = (int)subKey.GetValue("DataStorage");
                                Console.WriteLine("DataStorage Policy: "+dataStoragePolicy);
                                Service1.AppendLog("DataStorage Policy: " + dataStoragePolicy);

                                   
                                // A DataStorage value of 0 or below deletes the job by name once
                                // it has ended, while 1 or more keeps it. Either way, the key set
                                // above is what the method returns. A failing delete, like a
                                // registry failure, lands in the catch with that key already set.
                                if (dataStoragePolicy < 1)
                                {
                                    var deleteTranscriptionJobRequest = new DeleteTranscriptionJobRequest();
                                    deleteTranscriptionJobRequest.TranscriptionJobName = jobRandomName;
                                    client.DeleteTranscriptionJob(deleteTranscriptionJobRequest);
                                    Console.WriteLine("Transcription job deleted: " + jobRandomName);
                                    Service1.AppendLog("Transcription job deleted: " + jobRandomName);
                                }
                                else
                                {
                                    Console.WriteLine("Transcription job stored for PIP: " + jobRandomName);
                                    Service1.AppendLog("Transcription job stored for PIP: " + jobRandomName);
                                }
                                   
                           
                                



                                break;
                            }

                            // The wait between polls is read from application settings on every
                            // pass and passed to Thread.Sleep as milliseconds.
                            Thread.Sleep(Convert.ToInt32(SideCAR_Transcription_Service.Properties.Settings.Default.S3TRANSCRIBEJOBTIMERDURATION));
                        }

                    }
                 }
            }
            catch (Exception exception)
            {
                Service1.AppendLog("[transcribe] An Error has occured while calling AWS Transcribe API.");
                Service1.AppendLog("[transcribe] Exception " + exception.ToString());
            }


            return returnValue;
        }
        /// <summary>
        /// Works like DetectEntity but for key phrases: long text is split at spaces near 2250
        /// characters, all pieces go in one batch call, and the results are flattened into one
        /// list. Returns an empty list on any error.
        /// </summary>
        public static List<Amazon.Comprehend.Model.KeyPhrase> DetectKeyPhrase(String text, String LangCode = "en")
        {
            List<Amazon.Comprehend.Model.KeyPhrase> result = new List<Amazon.Comprehend.Model.KeyPhrase>();
            try
            {
                var client = new AmazonComprehendClient(Amazon.RegionEndpoint.USWest2);
                List<String> input = new List<string>();

                if (text.Length > 2250)
                {
                    input = text.EnumByNearestSpace(2250).ToList<string>();
                }
                else
                {
                    input.Add(text);
                }


                Service1.AppendLog("Calling DetectKeyPhrase API");
                var request = new Amazon.Comprehend.Model.BatchDetectKeyPhrasesRequest
                {
                    TextList = input,
                    LanguageCode = LangCode
                };

                var response = client.BatchDetectKeyPhrases(request);

                foreach (var item in response.ResultList)
                {
                    foreach (var keyPhrase in item.KeyPhrases)
                    {
                        result.Add(keyPhrase);

                    }
                }

                Service1.AppendLog("Done calling DetectkeyPhrase API");
            }
            catch (Exception exception)
            {
                Service1.AppendLog("An Error has occured while calling AWS Detect Key Phrases API.");
                Service1.AppendLog("Exception " + exception.ToString());
            }


            return result;
        }
        /// <summary>
        /// Returns null on any error, so a failure is not taken for a real result.
        /// </summary>
        public static Amazon.Comprehend.SentimentType DetectSentiment(String text, String LangCode = "en")
        {
            Amazon.Comprehend.SentimentType result = null;
            try
            {
                var client = new AmazonComprehendClient(Amazon.RegionEndpoint.USWest2);

                List<String> input = new List<string>();

                if (text.Length > 2250)
                {
                    input = text.EnumByNearestSpace(2250).ToList<string>();
                }
                else
                {
                    input.Add(text);
                }


                Service1.AppendLog("Calling DetectSentiment API");
                var request = new Amazon.Comprehend.Model.BatchDetectSentimentRequest
                {
                    TextList = input,
                    LanguageCode = LangCode
                };

                result = client.BatchDetectSentiment(request).ResultList[0].Sentiment;

                Service1.AppendLog("Done calling DetectSentiment API");
            }
            catch (Exception exception)
            {
                Service1.AppendLog("An Error has occured while calling AWS Detect Sentiment API.");
                Service1.AppendLog("Exception " + exception.ToString());
            }


            return result;
        }

    }
}
