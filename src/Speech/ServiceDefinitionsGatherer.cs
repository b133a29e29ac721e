/*
 * Gathers one speech endpoint definition and one language (CLU) endpoint definition for a product,
 * version and language. It first asks the remote key service, then merges in the best-matching
 * entries from local override settings. RecognitionFactory shares one instance between all callers
 * whose request matches IsProduct and starts GatherFromKeyService on a background task. Callers
 * poll the HasGathered, HasFailedToGather and IsGathering flags through
 * WaitForKeyServiceToBeGathered before reading the results with GetSpeechServiceDefinition and
 * GetLuisServiceDefinition. Clear discards the results so that a later GatherFromKeyService call
 * fetches again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using VoiceAssistant.Shared;
using VoiceAssistant.Shared.Diagnostic;

using ServiceDefinitionsClient;

namespace Recognition
{
    /// <summary>
    /// Gathers the endpoints that the componement should use.
    /// </summary>
    internal sealed class ServiceDefinitionsGatherer : IServiceDefinitionsGathererInternal, IServiceDefinitionsGatherer
    {
        /// <summary>
        /// Identity of this gatherer: IsProduct matches requests against these values and
        /// GatherFromKeyService sends them to the key service, which reads _version.Major and
        /// _version.Minor directly, so gathering needs a non-null version.
        /// </summary>
        string _product;
        Version _version;
        string _language;

        /// <summary>
        /// Receives one record from OutputDiagnostic after each successful gather.
        /// </summary>
        DiagnosticLog _diagnosticLog = new DiagnosticLog();

        /// <summary>
        /// Null until a gather produces them; set from the first valid key-service entry of each
        /// kind, then possibly altered in place or replaced by overrides, and nulled again by
        /// Clear.
        /// </summary>
        SpeechEndpointServiceDefinition _speechServiceDefinition;
        LuisEndpointServiceDefinition _luisServiceDefinition;

        /// <summary>
        /// Use the factory method RecognitionFactory.GetKeyServiceDefinitionsGatherer to obtain an instance of this class.
        /// </summary>
        /// <param name="product"></param>
        /// <param name="version"></param>
        /// <param name="language"></param>
        internal ServiceDefinitionsGatherer(string product, Version version, string language)
        {
            // Only stores the identity; no network work happens until GatherFromKeyService runs.
            _product = product;
            _version = version;
            _language = language;
        }

        /// <summary>
        /// Determines if this instance of the service definitions gatherer is the same as the product, version and language specified.
        /// </summary>
        /// <param name="product"></param>
        /// <param name="version"></param>
        /// <param name="language"></param>
        /// <returns></returns>
        public bool IsProduct(string product, Version version, string language)
        {
            // Product and language use exact, case-sensitive comparison here, while the override
            // matching below ignores case.
            if (product != _product)
            {
                return false;
            }

            // Only Major and Minor decide a match, so 2.3.1 and 2.3.7 share a gatherer while 2.4.0
            // gets its own; two null versions match, but a null version never matches a non-null
            // one.
            if (version?.Major != _version?.Major || version?.Minor != _version?.Minor)
            {
                return false;
            }

            if (language != _language)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Logs the services retrieved.
        /// </summary>
        /// <param name="services"></param>
        private void FSLogServices(List<ServiceDefinition> services)
        {
            // Numbers each service from 1 so the two log lines written for the same service can be
            // paired.
            int i = 0;

            FSLogging.Logging.FSLogInformation(LogSpeechControl.General, "Services gathered from the keyservice.");
            foreach (ServiceDefinition service in services)
            {
                i = i + 1;
                FSLogging.Logging.FSLogInformation(LogSpeechControl.General, $"{i}. serviceName:{service?.ServiceName}, Description {service?.Description}, ProductsSupported {service?.ProductsSupported}, Language {service?.Language}, endPointName {service?.EndPointName}");
                FSLogging.Logging.FSLogInformation(LogSpeechControl.General, $"{i}. endPoint:{service?.EndPoint}, appId {service?.AppId},Region {service?.Region},Key {(string.IsNullOrEmpty(service?.ServiceKey) ? "<none>" : "<set>")}, Version {service?.Version}");
            }
        }
        /// <summary>
        /// Creates a speech endpoint definition based on the service definition passed in.
        /// </summary>
        /// <param name="product"></param>
        /// <param name="language"></param>
        /// <param name="definition"></param>
        /// <returns></returns>
        private SpeechEndpointServiceDefinition CreateSpeechEndpointServiceDefinition(string product, string language, ServiceDefinition definition)
        {
            // A null result here is treated by GatherFromKeyService as a missing speech service,
            // leaving the field free for a later entry or an override.
            if (definition == null)
            {
                return null;
            }

            SpeechEndpointServiceDefinition endpoint = new SpeechEndpointServiceDefinition();

            // Only null is rejected, so an empty Region or ServiceKey string passes these checks
            // and is copied as is.
            if (definition.Region == null)
            {
                FSLogging.Logging.FSLogError(LogSpeechControl.General, "SpeechService Region cannot be empty.");
                return null;
            }

            if (definition.ServiceKey == null)
            {
                FSLogging.Logging.FSLogError(LogSpeechControl.General, "SpeechService ServiceKey cannot be empty.");
                return null;
            }

            // Product and language come from this gatherer, not from the service entry.
            endpoint.friendlyName = "SpeechService definition from Keyservice";
            endpoint.source = ServiceDefinitionSource.KeyService;
            endpoint.language = language;
            endpoint.product = product;
            endpoint.subscriptionKeyRegion = definition.Region;
            endpoint.subscriptionKey = definition.ServiceKey;

            return endpoint;
        }
        /// <summary>
        /// Creates a LUIS endpoint definition based on the service definition passed in.
        /// </summary>
        /// <param name="product"></param>
        /// <param name="language"></param>
        /// <param name="definition"></param>
        /// <returns></returns>
        private LuisEndpointServiceDefinition CreateLuisEndpointServiceDefinition(string product, string language, ServiceDefinition definition)
        {
            if (definition == null)
            {
                return null;
            }

            LuisEndpointServiceDefinition endpoint = new LuisEndpointServiceDefinition();

            // All four of AppId, Region, ServiceKey and EndPoint must be non-null; the first
            // missing one is logged and the whole entry is rejected.
            if (definition.AppId == null)
            {
                FSLogging.Logging.FSLogError(LogSpeechControl.General, "LuisService AppId cannot be empty.");
                return null;
            }

            if (definition.Region == null)
            {
                FSLogging.Logging.FSLogError(LogSpeechControl.General, "LuisService Region cannot be empty.");
                return null;
            }

            if (definition.ServiceKey == null)
            {
                FSLogging.Logging.FSLogError(LogSpeechControl.General, "LuisService ServiceKey cannot be empty.");
                return null;
            }

            if (definition.EndPoint == null)
            {
                FSLogging.Logging.FSLogError(LogSpeechControl.General, "LuisService Endpoint cannot be empty.");
                return null;
            }

            endpoint.friendlyName = "Clu service definition from key service";
            endpoint.source = ServiceDefinitionSource.KeyService;
            endpoint.language = language;
            endpoint.product = product;
            endpoint.appId = definition.AppId;
            endpoint.endpoint = definition.EndPoint;
            // The slot is fixed here; a non-blank slot in the override settings replaces it during
            // the merge.
            endpoint.slot = "Production";
            endpoint.key = definition.ServiceKey;

            return endpoint;
        }


        /// <summary>
        /// Gets the key service environment - this may be of the form DEV-M123 etc. so we can only have sand box environment or product.
        /// </summary>
        /// <returns></returns>
        private ServiceDefinitionClient.Environment GetKeyServiceEnvironment()
        {
            // This is the default
            ServiceDefinitionClient.Environment environment = ServiceDefinitionClient.Environment.Prod;

            // Only the value "staging", in any case, selects Staging; anything else, such as
            // "DEV-M123", stays Prod. A null setting would throw, and both callers run this inside
            // a try block.
            if (AdditionalVoiceAssistantSettings.Instance.GetKeyserviceEnvironment().Equals("staging", StringComparison.OrdinalIgnoreCase))
            {
                environment = ServiceDefinitionClient.Environment.Staging;
            }

            return environment;
        }
        /// <summary>
        /// Gathers Luis and Speech endpoints from the Key service
        /// </summary>
        public bool GatherFromKeyService()
        {
            // A call made while another gather is still running returns true without waiting for
            // the outcome, so callers must use WaitForKeyServiceToBeGathered to learn the real
            // result.
            if (HasGathered || IsGathering)
            {
                return true;
            }
            // Clearing the failure flag and setting IsGathering keeps waiters polling until this
            // run finishes.
            HasFailedToGather = false;
            IsGathering = true;

            List<ServiceDefinition> definitions = null;
            try
            {
                // A failure to create the client or to fetch is only logged; definitions stays
                // null and the overrides are still merged below.
                var client = ServiceDefinitionClient.CreateClient(GetKeyServiceEnvironment());
                // Major and minor are sent as separate strings, so version 5.2 becomes "5" and
                // "2".
                definitions = client.VoiceAssistServices(_product, _language, _version.Major.ToString(), _version.Minor.ToString());
            }
            catch (Exception ex)
            {
                FSLogging.Logging.FSLogFatal(LogSpeechControl.General, "Error in GatherFromKeyService " + ex.Message);
            }
            if (definitions != null)
            {
                FSLogServices(definitions);

                FSLogging.Logging.FSLogInformation(LogSpeechControl.General, $"Got {definitions.Count} services from key service.");

                // Fewer than two entries is logged but not fatal; whatever entries did arrive are
                // still used.
                if (definitions.Count < 2)
                {
                    FSLogging.Logging.FSLogError(LogSpeechControl.General, $"KeyService Error. Got only {definitions.Count} service(s) when expecting 2 or 3 services.");
                }

                foreach (var definition in definitions)
                {
                    // Service names match without regard to case, and entries with any other name
                    // are ignored. Because the field is only set while null, an invalid first
                    // entry leaves it null and the next entry with the same name is tried.
                    if (string.Compare(definition?.ServiceName, "SpeechService", true) == 0)
                    {
                        // Only the first one as we cache this object.
                        if (_speechServiceDefinition == null)
                        {
                            _speechServiceDefinition = CreateSpeechEndpointServiceDefinition(_product, _language, definition);
                        }
                    }
                    else if (string.Compare(definition?.ServiceName, "CluService", true) == 0)
                    {
                        // only support CLU
                        if (_luisServiceDefinition == null)
                        {
                            _luisServiceDefinition = CreateLuisEndpointServiceDefinition(_product, _language, definition);
                        }
                    }
                }
            }
            else
            {
                FSLogging.Logging.FSLogWarning(LogSpeechControl.General, string.Format("Failed to retrieve service definitions for {0} {1} {2}", _product, _language, _version.MajorRevision));
            }

            // Overrides are merged whether or not the fetch succeeded, so the override settings
            // alone can supply both definitions.
            MergeFromOverridesFile();

            if (_speechServiceDefinition == null)
            {
                FSLogging.Logging.FSLogError(LogSpeechControl.General, "KeyService Error. Need both Speech and Luis. Speech service definition is empty.");
            }
            if (_luisServiceDefinition == null)
            {
                FSLogging.Logging.FSLogError(LogSpeechControl.General, "KeyService Error. Need both Speech and Luis. Luis service definition is empty.");
            }

            // Success needs both definitions. Both outcome flags are set before IsGathering is
            // cleared, so a waiter that sees IsGathering false finds the final outcome already
            // recorded.
            HasGathered = (_speechServiceDefinition != null && _luisServiceDefinition != null);
            HasFailedToGather = !HasGathered;
            IsGathering = false;

            // The diagnostic record is written only on success.
            if (HasGathered)
            {
                OutputDiagnostic();
            }

            return HasGathered;
        }

        /// <summary>
        /// Waits until gathering the key service services has completed.
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public bool WaitForKeyServiceToBeGathered(TimeSpan timeout)
        {
            // Polls every 100 ms while gathering runs or while neither outcome flag is set; with a
            // 1 s timeout that is about ten checks. A timeout and a failed gather both return
            // false, and a gatherer that was never started waits the full timeout.
            DateTime startTime = DateTime.Now;
            while ((DateTime.Now - startTime).TotalMilliseconds < timeout.TotalMilliseconds)
            {
                if (IsGathering || (!HasGathered && !HasFailedToGather))
                {
                    Thread.Sleep(100); // Sleep within this polling loop for 100 ms
                }
                else
                {
                    break;
                }
            }

            return HasGathered;
        }

        /// <summary>
        ///  Reset the Key service flags so the service endpoints can be gathered again.
        /// </summary>
        public void Clear()
        {
            // HasFailedToGather and IsGathering are left as they are; resetting HasGathered is
            // enough for the next GatherFromKeyService call to pass its opening guard, unless a
            // gather is still running.
            HasGathered = false;
            _speechServiceDefinition = null;
            _luisServiceDefinition = null;
        }

        /// <summary>
        /// These flags carry the state between the gathering thread and any waiting threads.
        /// </summary>
        bool HasGathered { get; set; }
        bool HasFailedToGather { get; set; }
        bool IsGathering { get; set; }

        private void MergeFromOverridesFile()
        {
            // The two merges share one try block, so an exception during the speech merge also
            // skips the language merge.
            try
            {
                MergeSpeechEndpointsFromOverridesFile(AdditionalVoiceAssistantSettings.Instance.GetSpeechEndpointSettings());
                MergeLuisEndpointsFromOveridesFile(AdditionalVoiceAssistantSettings.Instance.GetLuisEndpointSettings());
            }
            catch (Exception ex)
            {
                FSLogging.Logging.FSLogError(LogSpeechControl.General, "Error in Merging " + ex.Message);
            }
        }

        private void MergeSpeechEndpointsFromOverridesFile(List<SpeechEndpointServiceDefinition> speechOverrides)
        {
            if (speechOverrides == null)
                return;

            // One slot per match level; within each level the first matching entry in the list is
            // kept and later ones are ignored.
            SpeechEndpointServiceDefinition foundProductLanguage = null;
            SpeechEndpointServiceDefinition foundProductGenericLanguage = null;
            SpeechEndpointServiceDefinition foundGenericProductLanguage = null;
            SpeechEndpointServiceDefinition foundGenericProductGenericLanguage = null;

            // Find the best match for the product and language.
            foreach (var speechOverride in speechOverrides)
            {
                // Product and language compare without regard to case, and "*" acts as a wildcard
                // for either.
                if (string.Compare(speechOverride.product, _product, true) == 0)
                {
                    if (string.Compare(speechOverride.language, _language, true) == 0)
                    {
                        if (foundProductLanguage == null)
                        {
                            foundProductLanguage = speechOverride;
                        }
                    }
                    else if (string.Compare(speechOverride.language, "*", true) == 0)
                    {
                        if (foundProductGenericLanguage == null)
                        {
                            foundProductGenericLanguage = speechOverride;
                        }
                    }
                }
                else if (string.Compare(speechOverride.product, "*", true) == 0)
                {
                    if (string.Compare(speechOverride.language, _language, true) == 0)
                    {
                        if (foundGenericProductLanguage == null)
                        {
                            foundGenericProductLanguage = speechOverride;
                        }
                    }
                    else if (string.Compare(speechOverride.language, "*", true) == 0)
                    {
                        if (foundGenericProductGenericLanguage == null)
                        {
                            foundGenericProductGenericLanguage = speechOverride;
                        }
                    }
                }
            }

            // Use in preference product and language, product and * then language and * then *
            var speechService = foundProductLanguage ?? foundProductGenericLanguage ?? foundGenericProductLanguage ?? foundGenericProductGenericLanguage;

            // When no entry matches at any level, the key-service definition is left untouched.
            if (speechService == null)
            {
                // Nothing to merge
                return;
            }

            // An existing key-service definition only takes the non-blank fields of the override;
            // otherwise the override entry itself becomes the definition, keeping its own product
            // and language values, which may be "*".
            if (_speechServiceDefinition != null)
            {
                UpdateSpeechEndpoint(_speechServiceDefinition, speechService);
            }
            else
            {
                _speechServiceDefinition = speechService;
            }
        }

        private void UpdateSpeechEndpoint(SpeechEndpointServiceDefinition destination, SpeechEndpointServiceDefinition source)
        {
            // From the overrides file
            destination.source = source.source;
            // The source is always taken from the override, but the other fields only when
            // non-blank; an override with an empty key and a set region keeps the key-service key
            // and changes only the region.
            if (!string.IsNullOrWhiteSpace(source.subscriptionKey))
            {
                destination.subscriptionKey = source.subscriptionKey;
            }
            if (!string.IsNullOrWhiteSpace(source.subscriptionKeyRegion))
            {
                destination.subscriptionKeyRegion = source.subscriptionKeyRegion;
            }
            if (!string.IsNullOrWhiteSpace(source.friendlyName))
            {
                destination.friendlyName = source.friendlyName;
            }
        }
        /// <summary>
        /// Figures out what the best luis endpoint match is to the product and language and merges that into the _luisServiceDefinition. It merges all
        /// options that are not empty from the best match found in the luis endpoint overries.
        /// </summary>
        private void MergeLuisEndpointsFromOveridesFile(List<LuisEndpointServiceDefinition> luisOverrides)
        {
            // A null list means there are no language overrides to merge.
            if (luisOverrides == null)
                return;

            LuisEndpointServiceDefinition foundProductLanguage = null;
            LuisEndpointServiceDefinition foundProductGenericLanguage = null;
            LuisEndpointServiceDefinition foundGenericProductLanguage = null;
            LuisEndpointServiceDefinition foundGenericProductGenericLanguage = null;

            // Find the best match for the product and language.
            foreach (var luisOverride in luisOverrides)
            {
                // Uses the same four-level matching as the speech merge: for product P and
                // language en-US, an entry (P, *) is preferred over (*, en-US), which is preferred
                // over (*, *).
                if (string.Compare(luisOverride.product, _product, true) == 0)
                {
                    if (string.Compare(luisOverride.language, _language, true) == 0)
                    {
                        if (foundProductLanguage == null)
                        {
                            foundProductLanguage = luisOverride;
                        }
                    }
                    else if (string.Compare(luisOverride.language, "*", true) == 0)
                    {
                        if (foundProductGenericLanguage == null)
                        {
                            foundProductGenericLanguage = luisOverride;
                        }
                    }
                }
                else if (string.Compare(luisOverride.product, "*", true) == 0)
                {
                    if (string.Compare(luisOverride.language, _language, true) == 0)
                    {
                        if (foundGenericProductLanguage == null)
                        {
                            foundGenericProductLanguage = luisOverride;
                        }
                    }
                    else if (string.Compare(luisOverride.language, "*", true) == 0)
                    {
                        if (foundGenericProductGenericLanguage == null)
                        {
                            foundGenericProductGenericLanguage = luisOverride;
                        }
                    }
                }
            }

            // Use in preference product and language, product and * then language and * then *
            var luisService = foundProductLanguage ?? foundProductGenericLanguage ?? foundGenericProductLanguage ?? foundGenericProductGenericLanguage;

            // When no entry matches at any level, the key-service definition is left untouched.
            if (luisService == null)
            {
                // Nothing to merge
                return;
            }

            // As with speech, either the non-blank fields are merged into the existing definition
            // or the override entry is stored as the definition.
            if (_luisServiceDefinition != null)
            {
                UpdateLuisEndpoint(_luisServiceDefinition, luisService);
            }
            else
            {
                _luisServiceDefinition = luisService;
            }
        }

        private void UpdateLuisEndpoint(LuisEndpointServiceDefinition destination, LuisEndpointServiceDefinition source)
        {
            // From the overrides file
            destination.source = source.source;
            if (!string.IsNullOrWhiteSpace(source.endpoint))
            {
                destination.endpoint = source.endpoint;
            }
            if (!string.IsNullOrWhiteSpace(source.appId))
            {
                destination.appId = source.appId;
            }
            // Unlike the speech merge, a language override can also replace the definition's
            // language.
            if (!string.IsNullOrWhiteSpace(source.language))
            {
                destination.language = source.language;
            }
            if (!string.IsNullOrWhiteSpace(source.key))
            {
                destination.key = source.key;
            }
            if (!string.IsNullOrWhiteSpace(source.slot))
            {
                destination.slot = source.slot;
            }
            if (!string.IsNullOrWhiteSpace(source.friendlyName))
            {
                destination.friendlyName = source.friendlyName;
            }
        }

        /// <summary>
        /// Builds the diagnostic sections from the current definitions; a null definition yields a
        /// null section, and an error while reading the environment yields an empty string.
        /// </summary>
        private void GetEndpointDiagnosticInfo(out DiagnosticRecord.ConnectionsDiagnosticSection.LanguageRecognitionServiceInfo languageRecognitionServicesInfo,
                                               out DiagnosticRecord.ConnectionsDiagnosticSection.SpeechRecognitionServiceInfo speechRecognitionServicesInfo,
                                               out string keyServiceEnvironmentStr)
        {
            try
            {
                var keyServiceEnvironment = GetKeyServiceEnvironment();
                keyServiceEnvironmentStr = keyServiceEnvironment.ToString();
            }
            catch (Exception ex)
            {
                FSLogging.Logging.FSLogError(LogSpeechControl.General, "GetEndpointDiagnosticInfo Failed: " + ex.Message);
                keyServiceEnvironmentStr = String.Empty;
            }

            if (_speechServiceDefinition != null)
            {
                // Id keeps only the first six characters of the subscription key. A null key would
                // throw here, and OutputDiagnostic's catch then records that error in the
                // diagnostic record instead of the connection details.
                speechRecognitionServicesInfo = new DiagnosticRecord.ConnectionsDiagnosticSection.SpeechRecognitionServiceInfo()
                {
                    FriendlyName = _speechServiceDefinition.friendlyName,
                    Product = _speechServiceDefinition.product,
                    Language = _speechServiceDefinition.language,
                    Id = new string(_speechServiceDefinition.subscriptionKey.Take(6).ToArray()),
                    Region = _speechServiceDefinition.subscriptionKeyRegion,
                    Source = _speechServiceDefinition.source.ToString()
                };
            }
            else
            {
                speechRecognitionServicesInfo = null;
            }

            if (_luisServiceDefinition != null)
            {
                languageRecognitionServicesInfo = new DiagnosticRecord.ConnectionsDiagnosticSection.LanguageRecognitionServiceInfo()
                {
                    FriendlyName = _luisServiceDefinition.friendlyName,
                    Product = _luisServiceDefinition.product,
                    Language = _luisServiceDefinition.language,
                    AppId = _luisServiceDefinition.appId,
                    Slot = _luisServiceDefinition.slot,
                    Source = _luisServiceDefinition.source.ToString()
                };
            }
            else
            {
                languageRecognitionServicesInfo = null;
            }
        }

        private void OutputDiagnostic()
        {
            // The run reason marks this record as produced by a key-service gather.
            DiagnosticRecord diagnosticRecord = new DiagnosticRecord(DiagnosticRecord.RunReason.GetKeyServicesDefinition);

            try
            {
                bool isConnected = false;
                // A negative result means the connection check itself failed; it is logged in hex
                // and the connection is reported as not connected.
                var result = NetworkHelper.GetIsConnectedToInternet(out isConnected);
                if (result < 0)
                {
                    FSLogging.Logging.FSLogError(LogSpeechControl.General, "Failed to determine if connected to the internet. Error: 0x" + result.ToString("X"));
                    isConnected = false;
                }

                DiagnosticRecord.ConnectionsDiagnosticSection.LanguageRecognitionServiceInfo languageRecognitionServicesInfo;
                DiagnosticRecord.ConnectionsDiagnosticSection.SpeechRecognitionServiceInfo speechRecognitionServicesInfo;
                string keyServiceEnvironmentStr;
                GetEndpointDiagnosticInfo(out languageRecognitionServicesInfo, out speechRecognitionServicesInfo, out keyServiceEnvironmentStr);

                DiagnosticRecord.ConnectionsDiagnosticSection connectionsDiagnostic = new DiagnosticRecord.ConnectionsDiagnosticSection
                {
                    InternetConnected = isConnected,
                    LanguageRecognitionService = languageRecognitionServicesInfo,
                    SpeechRecognitionService = speechRecognitionServicesInfo,
                    KeyServiceEnvironment = keyServiceEnvironmentStr
                };
                // The Connections section is attached only if every step above succeeded;
                // otherwise the record carries the exception text in Error.
                diagnosticRecord.Connections = connectionsDiagnostic;
            }
            catch (Exception ex)
            {
                FSLogging.Logging.FSLogError(LogSpeechControl.General, "Failed gathering diagnostic data.");
                diagnosticRecord.Error = ex.ToString();
            }

            // The returned task is not awaited, so OutputDiagnostic returns without waiting for
            // the record to be written.
            _diagnosticLog.AddRecordAsync(diagnosticRecord);
        }

        /// <summary>
        /// Gets the speech endpoint service definition if its available.
        /// </summary>
        /// <returns></returns>
        public SpeechEndpointServiceDefinition GetSpeechServiceDefinition() => _speechServiceDefinition;

        /// <summary>
        /// Gets the luis endpoint service definition if its available.
        /// </summary>
        /// <returns></returns>
        public LuisEndpointServiceDefinition GetLuisServiceDefinition() => _luisServiceDefinition;

    }
}
