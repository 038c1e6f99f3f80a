// Stand-in for AWSSDK.TranscribeService (Amazon Transcribe, a cloud service that cannot be had
// here). Every call fails the way an unreachable service does; its caller turns that into an
// empty result.
using Amazon.Runtime;
using Amazon.TranscribeService.Model;

namespace Amazon.TranscribeService
{
    public class LanguageCode : ConstantClass
    {
        /// <summary>
        /// Only en-US is defined here; the SDK's LanguageCode lists many more languages.
        /// </summary>
        public static readonly LanguageCode EnUS = new LanguageCode("en-US");
        public LanguageCode(string value) : base(value) { }
    }

    public class TranscriptionJobStatus : ConstantClass
    {
        /// <summary>
        /// Only IN_PROGRESS exists here; the SDK also defines QUEUED, COMPLETED and FAILED.
        /// </summary>
        public static readonly TranscriptionJobStatus IN_PROGRESS = new TranscriptionJobStatus("IN_PROGRESS");
        public TranscriptionJobStatus(string value) : base(value) { }
    }

    public class AmazonTranscribeServiceClient
    {
        static AmazonServiceException Unavailable() { return new AmazonServiceException("Amazon Transcribe is not available on this machine."); }

        public StartTranscriptionJobResponse StartTranscriptionJob(StartTranscriptionJobRequest request) { throw Unavailable(); }
        public GetTranscriptionJobResponse GetTranscriptionJob(GetTranscriptionJobRequest request) { throw Unavailable(); }
        public DeleteTranscriptionJobResponse DeleteTranscriptionJob(DeleteTranscriptionJobRequest request) { throw Unavailable(); }
    }
}

namespace Amazon.TranscribeService.Model
{
    public class Media { public string MediaFileUri { get; set; } }
    public class TranscriptionJob { public TranscriptionJobStatus TranscriptionJobStatus { get; set; } }

    public class StartTranscriptionJobRequest
    {
        public LanguageCode LanguageCode { get; set; }
        public string MediaFormat { get; set; }
        public Media Media { get; set; }
        public string OutputBucketName { get; set; }
        public string TranscriptionJobName { get; set; }
    }
    public class StartTranscriptionJobResponse { public TranscriptionJob TranscriptionJob { get; set; } }
    public class GetTranscriptionJobRequest { public string TranscriptionJobName { get; set; } }
    public class GetTranscriptionJobResponse { public TranscriptionJob TranscriptionJob { get; set; } }
    public class DeleteTranscriptionJobRequest { public string TranscriptionJobName { get; set; } }
    public class DeleteTranscriptionJobResponse { }
}
