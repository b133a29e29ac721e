using FSLogging;
using Microsoft.Azure.CognitiveServices.Language.LUIS.Runtime;
using Microsoft.Azure.CognitiveServices.Language.LUIS.Runtime.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Recognition.Interfaces;
using ServiceDefinitions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using VoiceAssistant.Shared;

namespace Recognition.Language
{
    class EntityJson
    {
        public string type { get; set; }
        public string text { get; set; }
        public long startIndex { get; set; }
        public long length { get; set; }

        public long modelTypeId { get; set; }
        public string modelType { get; set; }

        public List<string> recognitionSources { get; set; }
    }

    internal class LuisResponse : ILanguageRecognitionResponse
    {
        // Private Data

        private string _speechText;
        private CultureInfo _culture;
        private Prediction _prediction;

        public LuisResponse(string speechText, string locale, PredictionResponse prediction)
        {
            _speechText = speechText;
            _prediction = prediction.Prediction;

            try
            {
                _culture = new CultureInfo(locale); // Locale of the LUIS app
            }
            catch
            {
                // We are very lenient about locales that we allow the LUIS service to return.
            }
        }

        public string GetTopIntent()
        {
            return _prediction?.TopIntent;
        }

        public IReadOnlyDictionary<string, double?> GetIntents()
        {
            Dictionary<string, double?> intentsDict = new Dictionary<string, double?>();
            foreach (var intent in _prediction?.Intents)
            {
                intentsDict.Add(intent.Key, intent.Value.Score);
            }
            return new ReadOnlyDictionary<string, double?>(intentsDict);
        }

        /// <summary>
        ///  Retrieve a dictionary of entity names and the IReadonlyList of EntityInfo objects for each entity.  If an entity was not recognized there could be a list of size 0.
        ///  For List and Group entity types with e.g. multiple values for an entity, the list will contained multiple unnamed (null name) representation of each value e.g {{null, v1}, {null, v2}} 
        ///  The order of values in a list is not important and may be garbled, won't match the json ordering.  Though there may be unnamed {null, valN} entries.  It is expected that the caller is aware of which entities have list entitites.
        /// </summary>
        /// <returns>EntityInfo objects organized in a dictionary by entity name</returns>
        public IReadOnlyDictionary<string, IReadOnlyList<EntityInfo>> GetEntities()
        {
            if (_prediction?.Entities == null) return null;
            string instanceName = "$instance";
            object instance = null;
            if (!_prediction.Entities.TryGetValue(instanceName, out instance)) return null;
            JObject instanceObject = instance as JObject;
            if (instanceObject == null) return null;
            Dictionary<string, List<EntityJson>> instanceJson = DeserializeJToken<Dictionary<string, List<EntityJson>>>(instanceObject);
            if (instanceJson == null) return null;
            Dictionary<string, IReadOnlyList<EntityInfo>> retval = GetEntitiesDictionary(instanceJson);
            if (retval == null) return null;

            foreach (var kv in _prediction.Entities)
            {
                string entityName = kv.Key;
                if (entityName == instanceName) continue;
                JArray jarray = kv.Value as JArray;
                if (jarray == null) continue;
                long entityModelTypeId = 0;
                if (retval.ContainsKey(entityName))
                {
                    IReadOnlyList<EntityInfo> entityInfoList = retval[entityName];
                    if (entityInfoList.Count > 0)
                    {
                        entityModelTypeId = entityInfoList[0].ModelTypeId;
                    }
                } 
                switch(entityModelTypeId)
                {
                    case 2: // simple list
                    case 8: // Prebuilt Entities - simple list
                        ExtractEntityValuesFromStringList(entityName, jarray, retval);
                        break;

                    case 5: // composite list
                        ExtractEntityValuesFromStringListList(entityName, jarray, retval);
                        break;

                    default:
                        Logging.FSLogError(LogSpeechControl.General, "Unrecognized entity model type " + entityModelTypeId.ToString() + " for utterance " + _speechText);
                        break;
                }
            }
            return retval;
        }

        private Dictionary<string, IReadOnlyList<EntityInfo>> GetEntitiesDictionary(Dictionary<string, List<EntityJson>> instanceJson)
        {
            if (instanceJson == null) return null;
            Dictionary<string, IReadOnlyList<EntityInfo>> retval = new Dictionary<string, IReadOnlyList<EntityInfo>>();
            foreach (var kv in instanceJson)
            {
                string key = kv.Key;
                List<EntityInfo> entityInfoList = new List<EntityInfo>();
                foreach (var e in kv.Value)
                {
                    EntityInfo info = new EntityInfo();
                    info.StartIndex = e.startIndex;
                    info.Length = e.length;
                    info.ModelTypeId = e.modelTypeId;
                    entityInfoList.Add(info);
                }
                retval.Add(kv.Key, entityInfoList);
            }
            return retval;
        }

        /// <summary>
        /// Extract entity values from json corresponding to a simple LUIS list entity i.e. a list of strings.
        /// </summary>
        /// <param name="entityName">>Name of a simple list entity whose values will be extracted from jason. 'Simple' here meaning the entity is defined in LUIS as an array of single-valued lists.</param>
        /// <param name="entityValueArrayJSON">JArray corresponding to LUIS list entity dict entry value</param>
        /// <param name="entitiesDict">EntityInfo dictionary in which to place the entity values found in the json. This dictionary must contain an entry under entityName containing a list of EntityInfo objects accurately describing the number and indices of the values representend by entityValueArrayJSON.</param>
        /// <returns>true in success, false if method could not complete successfully due to input or json errors</returns>
        private bool ExtractEntityValuesFromStringList(string entityName, JArray entityValueArrayJSON, Dictionary<string, IReadOnlyList<EntityInfo>> entitiesDict)
        {
            if (string.IsNullOrWhiteSpace(entityName)) return false;
            if (entityValueArrayJSON == null) return false;
            if (entitiesDict == null) return false;
            List<string> entityValueList = DeserializeJToken<List<string>>(entityValueArrayJSON);
            if (entityValueList == null) return false;
            foreach (string evl in entityValueList)
            {
                if (entitiesDict.ContainsKey(entityName))
                {
                    foreach (EntityInfo ei in entitiesDict[entityName])
                    {
                        if (ei.Values.Count == 0)
                        {
                            ei.Values.Add(evl);
                            break; // each entity value should be all we need for each unnamed list entity info object
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Extract entity values from json corresponding to a composite LUIS list entity i.e. a list of list of strings.
        /// </summary>
        /// <param name="entityName">Name of a composite list entity whose values will be extracted from jason. 'Composite' here meaning the entity is defined in LUIS as an array of lists each having one or more values.</param>
        /// <param name="entityValueArrayJSON">JArray corresponding to LUIS list entity dict entry value</param>
        /// <param name="entitiesDict">EntityInfo dictionary in which to place the entity values found in the json. This dictionary must contain an entry under entityName containing a list of EntityInfo objects accurately describing the number and indices of the values representend by entityValueArrayJSON.</param>
        /// <returns>true in success, false if method could not complete successfully due to input or json errors</returns>
        private bool ExtractEntityValuesFromStringListList(string entityName, JArray entityValueArrayJSON, Dictionary<string, IReadOnlyList<EntityInfo>> entitiesDict)
        {
            if (string.IsNullOrWhiteSpace(entityName)) return false;
            if (entityValueArrayJSON == null) return false;
            if (entitiesDict == null) return false;
            List<List<string>> entityValueListList = DeserializeJToken<List<List<string>>>(entityValueArrayJSON);
            if (entityValueListList == null) return false;
            foreach (List<string> evl1 in entityValueListList)
            {
                if (entitiesDict.ContainsKey(entityName))
                {
                    foreach (EntityInfo ei in entitiesDict[entityName])
                    {
                        if (ei.Values.Count == 0)
                        {
                            ei.Values.AddRange(evl1);
                            break; // we'll only fill one of these and assume the order is unimportant - caller responsibility
                        }
                    }
                }
            }
            return true;
        }

        private T DeserializeJToken<T>(JToken jToken) where T : class
        {
            T retval = default(T);
            try
            {
                retval = jToken.ToObject<T>();
            }
            catch (Exception e)
            {
                ExceptionLogging.Log(_speechText, e);
            }
            return retval;
        }
    }

    internal class LuisConnection : ILanguageRecognition, IDisposable
    {
        #region Private Data

        private string _predictionSlot;
        private string _productName;
        private System.Version _productVersion;

        private string _predictionLanguage = null; // LUIS app was not changed if null
        private IServiceDefinitionsGatherer _serviceDefinitionsGatherer = null;

        private Guid _currentAppId = Guid.Empty;

        private LUISRuntimeClient _luisClient;

        private bool _isRecognizing = false;

        #endregion Private Data

        #region Events
        public event EventHandler LanguageRecognitionStarted;
        public event EventHandler LanguageRecognitionStopped;
        public event EventHandler<RecognitionCanceledEventArgs> LanguageRecognitionCanceled;
        #endregion Events

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool _disposed;
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                _luisClient?.Dispose();
            }

            _disposed = true;
        }

        /// <summary>
        /// Initialize the connection to the LUIS service
        /// </summary>
        /// <param name="productName">Product name</param>
        /// <param name="productVersion">e.g. 19.1.508.11002</param>
        /// <param name="predictionLanguage">LUIS prediction language</param>
        public bool Initialize(string productName, Version productVersion, string predictionLanguage)
        {
            _productName = productName;
            _productVersion = productVersion;

            if (predictionLanguage != null)
            {
                _predictionLanguage = predictionLanguage;
            }
            else
            {
                _predictionLanguage = "en-US";
            }

            // Only gather service definitions on initialize
            if (_serviceDefinitionsGatherer == null)
            {
                _serviceDefinitionsGatherer = RecognitionFactory.GetKeyServiceDefinitionsGatherer(_productName, _productVersion, _predictionLanguage, true);
            }
            return true;
        }

        public bool Destroy()
        {
            _currentAppId = Guid.Empty;
            _predictionSlot = null;
            _productName = null;
            _productVersion = null;
            _predictionLanguage = null;

            if (_luisClient != null)
            {
                _luisClient.Dispose();
                _luisClient = null;
            }

            // Definitions Gatherer might be in use by other recognition factory instances
            RecognitionFactory.ReleaseServiceDefinitionsGatherer(_serviceDefinitionsGatherer);
            _serviceDefinitionsGatherer = null;

            return true;
        }

        /// <summary>
        /// Create the LUIS endpoint client and set current LUIS App and predictionSlot if not already done.
        /// </summary>
        /// <param name="luisEndpointServiceDefinition"></param>
        /// <returns></returns>
        private bool CreateClient(LuisEndpointServiceDefinition luisEndpointServiceDefinition)
        {
            if (_luisClient != null) return true;

            if (luisEndpointServiceDefinition == null)
            {
                Logging.FSLogFatal(LogSpeechControl.General, "Failed to create LUIS client, missing service definitions.");
                return false;
            }

            // Check Key
            if (luisEndpointServiceDefinition.key == null)
            {
                Logging.FSLogError(LogSpeechControl.General, "Cannot find key for LUIS connection.");
                return false;
            }

            // Check Endpoint
            if (luisEndpointServiceDefinition.endpoint == null)
            {
                Logging.FSLogError(LogSpeechControl.General, "Cannot find endpoint for LUIS connection.");
                return false;
            }

            // Set appId
            try
            {
                _currentAppId = Guid.Parse(luisEndpointServiceDefinition.appId);
            }
            catch (Exception ee)
            {
                Logging.FSLogError(LogSpeechControl.General, $"Cannot parse appId {luisEndpointServiceDefinition.appId}. {ee.Message}  We have problem.");
                return false;
            }

            _predictionSlot = luisEndpointServiceDefinition.slot;

            // Log the endpoint details (except for the key)
            Logging.FSLogInformation(LogSpeechControl.General, $"Endpoint details: {luisEndpointServiceDefinition.endpoint},{luisEndpointServiceDefinition.slot},{luisEndpointServiceDefinition.appId}{luisEndpointServiceDefinition.appId} ");

            // Create LUIS Client
            ApiKeyServiceClientCredentials luisCredentials = new ApiKeyServiceClientCredentials(luisEndpointServiceDefinition.key);
            _luisClient = new LUISRuntimeClient(luisCredentials) { Endpoint = luisEndpointServiceDefinition.endpoint };
            return true;
        }

        /// <summary>
        /// Get LUIS intents and entities for an utterance
        /// </summary>
        /// <param name="message">e.g. "Order roadster with red hat"</param>
        /// <param name="log">Input and prediction logging to the service</param>
        /// <returns>LUISResponse</returns>
        public async Task<ILanguageRecognitionResponse> GetPredictionAsync(string message, bool log)
        {
            // Check to Create LUIS Client
            if (_luisClient == null)
            {
                var luisEndpointServiceDefinition = _serviceDefinitionsGatherer.GetLuisServiceDefinition();
                if (luisEndpointServiceDefinition == null)
                {
                    Logging.FSLogFatal(LogSpeechControl.General, "No luis definitions found anywhere.");
                    LanguageRecognitionCanceled?.Invoke(this, new RecognitionCanceledEventArgs(CancellationErrors.BadServiceDefinition));
                    return null;
                }

                CreateClient(luisEndpointServiceDefinition);
            }

            if (_luisClient == null)
            {
                LanguageRecognitionCanceled?.Invoke(this, new RecognitionCanceledEventArgs(CancellationErrors.RuntimeError));
                return null;
            }


            _isRecognizing = true;

            PredictionRequestOptions predictionRequestOptions = new PredictionRequestOptions()
            {
                DatetimeReference = DateTime.Now,
                PreferExternalEntities = true
            };

            // PredictionRequest set for all use
            PredictionRequest predictionRequest = new PredictionRequest()
            {
                Query = message,
                Options = predictionRequestOptions
            };

            LanguageRecognitionStarted?.Invoke(this, EventArgs.Empty);

            PredictionResponse predictionResponse = null;
            try
            {
                predictionResponse = await _luisClient.Prediction.GetSlotPredictionAsync(_currentAppId, _predictionSlot, predictionRequest, showAllIntents: true, verbose: true, log: log).ConfigureAwait(false);
            }
            catch (Exception ee)
            {
                _isRecognizing = false;

                CancellationErrors cancelReason = CancellationErrors.RuntimeError;
                if (ee is HttpRequestException)
                {
                    // Network failure, lost connection, bad endpoint name, etc.
                    cancelReason = CancellationErrors.ConnectionFailure;
                }

                LanguageRecognitionCanceled?.Invoke(this, new RecognitionCanceledEventArgs(cancelReason));
                ExceptionLogging.Log("GetSlotPredictionAsync Exception", ee);
                return null;
            }

            _isRecognizing = false;

            // Intents and Entity logging
            if (predictionResponse != null)
            {
                LanguageRecognitionStopped?.Invoke(this, EventArgs.Empty);
                foreach (var x in predictionResponse?.Prediction?.Intents)
                {
                    Logging.FSLog(LogSpeechControl.General, $"{x.Key}:{x.Value.Score}");
                }
                foreach (var x in predictionResponse?.Prediction?.Entities)
                {
                    Logging.FSLog(LogSpeechControl.General, $"{x.Key}:{x.Value}");
                }
                return new LuisResponse(message, _predictionLanguage, predictionResponse);
            }

            LanguageRecognitionCanceled?.Invoke(this, new RecognitionCanceledEventArgs(CancellationErrors.RuntimeError));
            return null;
        }

        public bool IsRecognizing()
        {
            return _isRecognizing;
        }

        [Conditional("DEBUG")]
        private void DebugOutput(Prediction prediction)
        {
            if (prediction != null)
            {
                string entitiesString = $"Intent={prediction.TopIntent}; Entities=\n";
                foreach (var entity in prediction.Entities)
                {
                    if (entity.Key != "$instance")
                    {
                        entitiesString = $"{entitiesString} {entity.Key}={entity.Value}";
                    }
                }
            }
        }
    }
}
