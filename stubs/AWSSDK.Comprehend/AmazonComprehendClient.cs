// Stand-in for AWSSDK.Comprehend (Amazon Comprehend, a cloud service that cannot be had here).
// Every call fails the way an unreachable service does; its callers turn that into empty results.
using System.Collections.Generic;
using Amazon.Comprehend.Model;
using Amazon.Runtime;

namespace Amazon.Comprehend
{
    public class SentimentType : ConstantClass
    {
        /// <summary>
        /// Only MIXED is defined here; the SDK's SentimentType also has POSITIVE, NEGATIVE and
        /// NEUTRAL.
        /// </summary>
        public static readonly SentimentType MIXED = new SentimentType("MIXED");
        public SentimentType(string value) : base(value) { }
    }

    public class AmazonComprehendClient
    {
        public RegionEndpoint Region { get; }

        public AmazonComprehendClient(RegionEndpoint region) { Region = region; }

        static AmazonServiceException Unavailable() { return new AmazonServiceException("Amazon Comprehend is not available on this machine."); }

        public DetectDominantLanguageResponse DetectDominantLanguage(DetectDominantLanguageRequest request) { throw Unavailable(); }
        public BatchDetectEntitiesResponse BatchDetectEntities(BatchDetectEntitiesRequest request) { throw Unavailable(); }
        public BatchDetectKeyPhrasesResponse BatchDetectKeyPhrases(BatchDetectKeyPhrasesRequest request) { throw Unavailable(); }
        public BatchDetectSentimentResponse BatchDetectSentiment(BatchDetectSentimentRequest request) { throw Unavailable(); }
    }
}

namespace Amazon.Comprehend.Model
{
    public class DominantLanguage { public string LanguageCode { get; set; } }
    /// <summary>
    /// Entity and KeyPhrase are empty here, while the SDK's carry Text, Score and offsets, and
    /// Entity also has a Type.
    /// </summary>
    public class Entity { }
    public class KeyPhrase { }

    public class DetectDominantLanguageRequest { public string Text { get; set; } }
    public class DetectDominantLanguageResponse { public List<DominantLanguage> Languages { get; set; } }

    public class BatchDetectEntitiesRequest { public List<string> TextList { get; set; } public string LanguageCode { get; set; } }
    public class BatchDetectEntitiesItemResult { public List<Entity> Entities { get; set; } }
    public class BatchDetectEntitiesResponse { public List<BatchDetectEntitiesItemResult> ResultList { get; set; } }

    public class BatchDetectKeyPhrasesRequest { public List<string> TextList { get; set; } public string LanguageCode { get; set; } }
    public class BatchDetectKeyPhrasesItemResult { public List<KeyPhrase> KeyPhrases { get; set; } }
    public class BatchDetectKeyPhrasesResponse { public List<BatchDetectKeyPhrasesItemResult> ResultList { get; set; } }

    public class BatchDetectSentimentRequest { public List<string> TextList { get; set; } public string LanguageCode { get; set; } }
    public class BatchDetectSentimentItemResult { public SentimentType Sentiment { get; set; } }
    public class BatchDetectSentimentResponse { public List<BatchDetectSentimentItemResult> ResultList { get; set; } }
}
