/*
 * Holds one diagnostic entry: a fixed run reason, an optional connections section and an error
 * text. All of them are public properties, so JSON serialization writes them. The connections
 * section gives a connectivity flag, the key service environment, and the speech and language
 * endpoints used, each with its source.
 */
namespace VoiceAssistant.Shared.Diagnostic
{
    /// <summary>
    /// One record of the diagnostics log.
    /// </summary>
    public class DiagnosticRecord
    {
        public enum RunReason
        {
            GetKeyServicesDefinition,
        }

        public DiagnosticRecord(RunReason reason)
        {
            Reason = reason;
        }

        /// <summary>
        /// Read-only and set only by the constructor; System.Text.Json still serializes getter-only
        /// properties.
        /// </summary>
        public RunReason Reason { get; }

        /// <summary>
        /// Null unless assigned, and it is then written as null.
        /// </summary>
        public ConnectionsDiagnosticSection Connections { get; set; }

        public string Error { get; set; }

        public class ConnectionsDiagnosticSection
        {
            public bool InternetConnected { get; set; }
            public LanguageRecognitionServiceInfo LanguageRecognitionService { get; set; }
            public SpeechRecognitionServiceInfo SpeechRecognitionService { get; set; }
            public string KeyServiceEnvironment { get; set; }

            /// <summary>
            /// Has fields matching the language understanding definition's name, product, language,
            /// appId, slot and source, but no key or endpoint; Source is text, so a
            /// ServiceDefinitionSource must be converted.
            /// </summary>
            public class LanguageRecognitionServiceInfo
            {
                public string FriendlyName { get; set; }
                public string Product { get; set; }
                public string Language { get; set; }
                public string AppId { get; set; }
                public string Slot { get; set; }
                public string Source { get; set; }
            }

            /// <summary>
            /// Region matches the speech definition's subscriptionKeyRegion; there is no field for
            /// the subscription key.
            /// </summary>
            public class SpeechRecognitionServiceInfo
            {
                public string FriendlyName { get; set; }
                public string Product { get; set; }
                public string Language { get; set; }
                public string Id { get; set; }
                public string Region { get; set; }
                public string Source { get; set; }
            }
        }
    }
}
