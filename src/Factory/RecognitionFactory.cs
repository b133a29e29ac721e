using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VoiceAssistant.Shared;
using Recognition.Interfaces;
using Recognition.Language;
using Recognition.Speech;

using ServiceDefinitionsClient;

namespace Recognition
{
    /// <summary>
    /// Class to provide instances
    /// </summary>
    public static class RecognitionFactory
    {
        /// <summary>
        ///  Dictionary containing the number of users of a Key service gatherer
        /// </summary>
        static readonly Dictionary<IServiceDefinitionsGathererInternal, int> _keyServiceGatherers = new Dictionary<IServiceDefinitionsGathererInternal, int>();

        public static IKeywordRecognition CreateKeywordRecognitionInstance() => new KeywordConnection();
        public static ISpeechRecognition CreateSpeechRecognitionInstance() => new SpeechConnection();
        public static ILanguageRecognition CreateLanguageRecognitionInstance(LanguageRecognitionTechnology technology = LanguageRecognitionTechnology.CLU, bool floatingNumberWorkaroundEnabled = true)
        {
            FSLogging.Logging.FSLogInformation(LogSpeechControl.General, "Create CLU client");
            // For now at least only support CLU connection. In order to support additional connections we will need
            // to update SpeechEndpointServiceDefinition and LuisEndpointServiceDefinition to take some generic form.
            return new CluConnection(floatingNumberWorkaroundEnabled);
        }

        /// <summary>
        /// Gets the key service object for the parameters provided.
        /// A single instance of the key service definitions gatherer is used unless diffferent system versions are used.
        /// Each user calls (A):
        ///    serviceDefinitionsGatherer = RecognitionFactory.GetKeyServiceDefinitionsGatherer(product, version, language);
        ///    var services = serviceDefinitionsGatherer.WaitForKeyServiceToBeGathered();
        /// and then when its finished its doen
        ///    RecognitionFactory.ReleaseServiceDefinitionsGatherer(serviceDefinitionsGatherer);
        /// This will use a single instance of the gatherer unless differing versions of the system are used in which case
        /// each version will have its own instance. When the last user calls ReleaseServiceDefinitionsGatherer, the gatherer is destroyed.
        /// </summary>
        /// <param name="product"></param>
        /// <param name="version"></param>
        /// <param name="language"></param>
        /// <returns></returns>
        public static IServiceDefinitionsGatherer GetKeyServiceDefinitionsGatherer(string product, Version version, string language)
        {
            IServiceDefinitionsGathererInternal gatherer = null;

            lock (_keyServiceGatherers)
            {
                foreach (var kvp in _keyServiceGatherers)
                {
                    if (kvp.Key.IsProduct(product, version, language))
                    {
                        gatherer = kvp.Key;
                        break;
                    }
                }

                if (gatherer != null)
                {
                    // Increase the use of this gatherer.
                    _keyServiceGatherers[gatherer]++;
                }
                else
                {
                    // not found so try for one.
                    gatherer = new ServiceDefinitionsGatherer(product, version, language);
                    _keyServiceGatherers.Add(gatherer, 1);
                    Task.Run(() => gatherer.GatherFromKeyService());
                }
            }
            return gatherer;
        }

        /// <summary>
        /// Only the last reference to this instance being discarded will cause the object to be destoryed. If this is the last reference to this
        /// instance of the gatherer the AccecssToken can potentially be used by another service so the UpdaeAccessTokenAsync task must be
        /// stopped.
        /// </summary>
        /// <param name="serviceDefinitionsGatherer"></param>
        public static void ReleaseServiceDefinitionsGatherer(IServiceDefinitionsGatherer serviceDefinitionsGatherer)
        {
            if (serviceDefinitionsGatherer is IServiceDefinitionsGathererInternal gatherer)
            {
                // Keep count of the creators of an instance of the gatherer
                lock (_keyServiceGatherers)
                {
                    if (_keyServiceGatherers.ContainsKey(gatherer))
                    {
                        _keyServiceGatherers[gatherer]--;
                        if (_keyServiceGatherers[gatherer] <= 0)
                        {
                            _keyServiceGatherers.Remove(gatherer);
                        }
                        else
                        {
                            // ok to release this gatherer however there are still other users
                            return;
                        }
                    }
                }
                gatherer.Clear();
            }
        }

    }
}
