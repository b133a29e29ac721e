namespace VoiceAssistant.Shared
{
    /// <summary>
    /// Where a service definition came from.
    /// </summary>
    public enum ServiceDefinitionSource
    {
        KeyService,
        OverridesFile,
    }

    /// <summary>
    /// The speech service's key and region for a product and language.
    /// </summary>
    public class SpeechEndpointServiceDefinition
    {
        public string friendlyName;
        public ServiceDefinitionSource source;
        public string language;
        public string product;
        public string subscriptionKey;
        public string subscriptionKeyRegion;
    }

    /// <summary>
    /// The language understanding service's endpoint, app and key for a product and language.
    /// </summary>
    public class LuisEndpointServiceDefinition
    {
        public string friendlyName;
        public ServiceDefinitionSource source;
        public string language;
        public string product;
        public string appId;
        public string endpoint;
        public string slot;
        public string key;
    }
}
