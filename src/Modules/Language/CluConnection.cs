/*
 * Sends a text utterance to an Azure conversational language understanding deployment and turns
 * the reply into an ILanguageRecognitionResponse. Initialize must run first because it stores the
 * language and obtains the service definitions gatherer. The first prediction call uses that
 * gatherer to build the ConversationAnalysisClient. Later calls reuse the client until Destroy
 * clears it. Each prediction raises started, stopped or canceled events around the request and
 * returns null on any failure.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using Azure;
using Azure.AI.Language.Conversations;
using Azure.Core;
using Azure.Core.Serialization;
using FSLogging;
using Recognition.Interfaces;
using VoiceAssistant.Shared;

namespace Recognition.Language
{
  /// <summary>
  /// The instance holds one lazily created client and the project and deployment names taken from
  /// the same service definition, so the request parameters always match the client's endpoint.
  /// </summary>
  class CluConnection : ILanguageRecognition
  {
    string _projectName;
    string _deploymentName;
    string _productName;
    Version _productVersion;
    string _predictionLanguage;
    /// <summary>
    /// The constructor option that allows the decimal comma check at all.
    /// </summary>
    bool _floatingNumberWorkaroundEnabled;
    /// <summary>
    /// The decision for the current language, made in Initialize and passed unchanged to every
    /// CluResponse.
    /// </summary>
    bool _useFloatingNumberWorkaround;
    IServiceDefinitionsGatherer _serviceDefinitionsGatherer;
    ConversationAnalysisClient _cluClient;
    bool _isRecognizing;

    public event EventHandler LanguageRecognitionStarted;
    public event EventHandler LanguageRecognitionStopped;
    public event EventHandler<RecognitionCanceledEventArgs> LanguageRecognitionCanceled;

    public CluConnection(bool floatingNumberWorkaroundEnabled)
    {
      _floatingNumberWorkaroundEnabled = floatingNumberWorkaroundEnabled;
    }

    /// <summary>
    /// Always returns true, even when the culture lookup fails.
    /// </summary>
    public bool Initialize(string productName, Version productVersion, string predictionLanguage)
    {
      // Store productName and productVersion
      _productName = productName;
      _productVersion = productVersion;

      // Store predictionLanguage, set to 'en-US' if not set
      if (predictionLanguage != null)
      {
        _predictionLanguage = predictionLanguage;
      }
      else
      {
        _predictionLanguage = "en-US";
      }

      // Check if we need to use the floating number workaround (for countries such as Norway using '1,1' instead of '1.1')
      CultureInfo ci = null;
      // For example, "en-US" has "." as its separator, so the flag stays false. A culture whose
      // separator is "," sets it to true.
      if (_floatingNumberWorkaroundEnabled)
      {
        // An unknown culture name makes the CultureInfo constructor throw, and the empty catch
        // leaves the flag false.
        try
        {
          ci = new CultureInfo(_predictionLanguage);
          if (ci.NumberFormat.NumberDecimalSeparator == ",")
          {
            _useFloatingNumberWorkaround = true;
          }
        }
        catch 
        {
        }
      }

      // If existing _serviceDefinitionsGatherer is null, get it from RecognitionFactory
      if (_serviceDefinitionsGatherer == null)
      {
        // It is fetched only when none is held, so a repeated Initialize keeps the first gatherer.
        // Destroy releases it and sets it to null, so the next Initialize gets a new one.
        _serviceDefinitionsGatherer = RecognitionFactory.GetKeyServiceDefinitionsGatherer(_productName, _productVersion, _predictionLanguage);
      }

      return true;
    }

    /// <summary>
    /// After this, GetPredictionAsync cannot be used until Initialize supplies a gatherer again.
    /// </summary>
    public bool Destroy()
    {
      // Clear all references
      _productName = null;
      _deploymentName = null;
      _productVersion = null;
      _predictionLanguage = null;
      _cluClient = null;

      // Release _serviceDefinitionsGatherer
      RecognitionFactory.ReleaseServiceDefinitionsGatherer(_serviceDefinitionsGatherer);
      _serviceDefinitionsGatherer = null;

      return true;
    }

    /// <summary>
    /// Returns true at once when a client already exists, so a definition passed later is ignored.
    /// A missing key or endpoint leaves _cluClient null.
    /// </summary>
    bool CreateClient(LuisEndpointServiceDefinition cluEndpointServiceDefinition)
    {
      // If CLU client already exist, exit
      if (_cluClient != null)
      {
        return true;
      }

      // Check if service definition has been provided, log error if not
      if (cluEndpointServiceDefinition == null)
      {
        Logging.FSLogFatal(LogSpeechControl.General, "Failed to create CLU client, missing service definitions.");
        return false;
      }

      // Validate key
      if (cluEndpointServiceDefinition.key == null)
      {
        Logging.FSLogError(LogSpeechControl.General, "Cannot find key for CLU connection.");
        return false;
      }

      // Validate endpoint
      if (cluEndpointServiceDefinition.endpoint == null)
      {
        Logging.FSLogError(LogSpeechControl.General, "Cannot find endpoint for CLU connection.");
        return false;
      }
      
      // Save project name and deployment name
      _projectName = cluEndpointServiceDefinition.appId;
      _deploymentName = cluEndpointServiceDefinition.slot;
      
      // Log connection details
      Logging.FSLogInformation(LogSpeechControl.General, $"CLU Endpoint details:{cluEndpointServiceDefinition.endpoint},***,{cluEndpointServiceDefinition.appId},{cluEndpointServiceDefinition.slot}");

      // Create credentials and client
      Uri endpoint = new Uri(cluEndpointServiceDefinition.endpoint);
      AzureKeyCredential credential = new AzureKeyCredential(cluEndpointServiceDefinition.key);
      _cluClient = new ConversationAnalysisClient(endpoint, credential);

      return true;
    }

    /// <summary>
    /// Returns null on every failure path. Canceled is raised for missing definitions, a failed
    /// client build, a thrown request or a null response. A failure while reading the reply is only
    /// logged.
    /// </summary>
    public async Task<ILanguageRecognitionResponse> GetPredictionAsync(string message, bool log)
    {
      if (_cluClient == null)
      {
        LuisEndpointServiceDefinition cluEndpointServiceDefinition = _serviceDefinitionsGatherer.GetLuisServiceDefinition();
        if (cluEndpointServiceDefinition == null)
        {
          Logging.FSLogFatal(LogSpeechControl.General, "No CLU definitions found anywhere.");
          LanguageRecognitionCanceled?.Invoke(this, new RecognitionCanceledEventArgs(CancellationErrors.NoServiceDefinitionsFound));
          return null;
        }
        // The result is ignored. If creation fails, _cluClient stays null and the check below
        // falls through to the UnspecifiedReason cancel.
        CreateClient(cluEndpointServiceDefinition);
      }

      if (_cluClient != null)
      {
        _isRecognizing = true;

        // The input for the prediction
        var data = new
        {
          analysisInput = new
          {
            conversationItem = new
            {
              text = message,
              id = "1",
              participantId = "1"
            }
          },
          parameters = new
          {
            projectName = _projectName,
            deploymentName = _deploymentName,
            stringIndexType = "Utf16CodeUnit"
          },
          kind = "Conversation"
        };

        // Convert input to JSON and into a RequestContent
        RequestContent content = RequestContent.Create(data, JsonPropertyNames.CamelCase);

        LanguageRecognitionStarted?.Invoke(this, EventArgs.Empty);

        Response response = null;
        try
        {
          // With ConfigureAwait(false), the code after the await may run on a thread-pool thread,
          // so the stopped and canceled events may not reach handlers on the caller's context.
          response = await _cluClient.AnalyzeConversationAsync(content).ConfigureAwait(false);
        }
        catch (Exception e)
        {
          _isRecognizing = false;

          CancellationErrors cancellationReason = CancellationErrors.UnspecifiedReason;
          // Any other exception type is reported as UnspecifiedReason.
          if (e is HttpRequestException)
          {
            cancellationReason = CancellationErrors.NoInternetConnection;
          }
          LanguageRecognitionCanceled?.Invoke(this, new RecognitionCanceledEventArgs(cancellationReason));

          ExceptionLogging.Log("GetSlotPredictionAsync Exception", e);
          return null;
        }
        _isRecognizing = false;

        if (response != null)
        {
          // Stopped is raised only when a response object exists, before its content is parsed.
          LanguageRecognitionStopped?.Invoke(this, EventArgs.Empty);

          try
          {
            // Here, Result is the JSON "result" property, not a Task. With camelCase naming, the
            // PascalCase member names on the dynamic object map to the reply's camelCase JSON
            // keys.
            dynamic conversationPrediction = response.Content.ToDynamicFromJson(JsonPropertyNames.CamelCase).Result.Prediction;
            LogConversationPrediction(message, conversationPrediction);


            return new CluResponse(message, conversationPrediction, _useFloatingNumberWorkaround);
          }

          catch (Exception e)
          {
            ExceptionLogging.Log("GetSlotPredictionAsync Exception", e);
            return null;
          }
        }
      }

      // This is reached when no client could be built or the response was null.
      LanguageRecognitionCanceled?.Invoke(this, new RecognitionCanceledEventArgs(CancellationErrors.UnspecifiedReason));

      return null;
    }
    
    public bool IsRecognizing()
    {
      return _isRecognizing;
    }

    /// <summary>
    /// Logs each intent's category and confidence, then each entity's category, text, offset and
    /// length. Resolutions are logged when present, and extra information only when an entity has
    /// no resolutions.
    /// </summary>
    private void LogConversationPrediction(string message, dynamic conversationPrediction)
    {
      foreach (var intent in conversationPrediction.Intents)
      {
        Logging.FSLog(LogSpeechControl.General, $"{intent.Category}:{intent.ConfidenceScore}");
      }

      foreach (var entity in conversationPrediction.Entities)
      {
        Logging.FSLog(LogSpeechControl.General, $"{entity.Category}:{entity.Text}:{entity.Offset}:{entity.Length}");
        
        if (entity.Resolutions != null)
        {
          foreach (var resolution in entity.Resolutions)
          {
            Logging.FSLog(LogSpeechControl.General, $"{resolution.ResolutionKind}:{resolution.Value}");
          }
        }
        else if (entity?.ExtraInformation != null)
        {
          foreach (var extraInformation in entity.ExtraInformation)
          {
            Logging.FSLog(LogSpeechControl.General, $"{extraInformation.ExtraInformationKind}:{extraInformation.Key}");
          }
        }
      }
    }
  }
}
