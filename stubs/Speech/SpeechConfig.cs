// Stand-in for the Speech SDK (Microsoft.CognitiveServices.Speech), which is not served here.
namespace Microsoft.CognitiveServices.Speech
{
    /// <summary>
    /// The speech service's key, region and recognition language.
    /// </summary>
    public class SpeechConfig
    {
        SpeechConfig(string subscriptionKey, string region)
        {
            SubscriptionKey = subscriptionKey;
            Region = region;
        }

        public static SpeechConfig FromSubscription(string subscriptionKey, string region) => new SpeechConfig(subscriptionKey, region);

        internal string SubscriptionKey { get; }

        internal string Region { get; }

        public string SpeechRecognitionLanguage { get; set; }
    }
}
