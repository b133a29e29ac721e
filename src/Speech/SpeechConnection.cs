/*
 * Performs single-utterance speech recognition with the Speech SDK's SpeechRecognizer and forwards
 * its session, speech detection, partial result, final result and cancellation events to its own
 * events. Initialize stores the product, version and recognition language. Enable sets up the
 * microphone and obtains a service definitions gatherer from RecognitionFactory with those stored
 * values, so Initialize should come first. RecognizeOnceAsync creates the recognizer lazily from
 * the gathered subscription key and region, runs one recognition and rebuilds the audio setup
 * after a canceled result.
 */
using System;
using System.Threading.Tasks;

using VoiceAssistant.Shared;

using Microsoft.CognitiveServices.Speech;
using Logging = FSLogging.Logging;
using Recognition.Interfaces;

namespace Recognition.Speech
{
    class SpeechConnection : AudioRecognizerBase, ISpeechRecognition, IDisposable
    {
        bool _isInitialized = false;

        string _productName;
        Version _productVersion;
        string _recognitionLanguage;
        /// <summary>
        /// Obtained in Enable and handed back to RecognitionFactory in Destroy; it stays null until
        /// Enable runs.
        /// </summary>
        IServiceDefinitionsGatherer _serviceDefinitionsGatherer;

        SpeechRecognizer _speechRecognizer;

        /// <summary>
        /// Set by the session started callback and cleared by the session stopped and canceled
        /// callbacks; IsRecognizing reports it.
        /// </summary>
        bool _isRecognizing = false;

        bool _disposed = false;

        #region Events

        public event EventHandler SessionStarted;
        public event EventHandler SessionStopped;
        public event EventHandler<RecognitionCanceledEventArgs> SpeechRecognitionCanceled;
        public event EventHandler SpeechStartDetected;
        public event EventHandler SpeechEndDetected;
        public event EventHandler<RecognizedTextEventArgs> SpeechRecognizing;
        public event EventHandler<RecognizedTextEventArgs> SpeechRecognized;

        #endregion

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
            // Suppress finalization
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Destroy runs before the recognizer is disposed and releases the gatherer; repeated calls
        /// do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // Free any other managed objects.
                Destroy();
                _speechRecognizer?.Dispose();
            }

            _disposed = true;
        }

        #endregion

        #region ISpeechRecognition implementation

        /// <summary>
        /// Returns false for a blank product or language or a null version and leaves state
        /// unchanged. Once initialized, later calls keep the first values and return true.
        /// </summary>
        public bool Initialize(string productName, Version productVersion, string recognitionLanguage)
        {
            if (string.IsNullOrWhiteSpace(productName) ||
                productVersion is null
                || string.IsNullOrWhiteSpace(recognitionLanguage))
            {
                return false;
            }

            if (!_isInitialized)
            {
                _productName = productName;
                _productVersion = productVersion;
                _recognitionLanguage = recognitionLanguage;

                _isInitialized = true;
            }

            return _isInitialized;
        }

        /// <summary>
        /// Clears the stored product values and returns the gatherer to the factory; the recognizer
        /// stays until Disable or Dispose.
        /// </summary>
        public bool Destroy()
        {
            _productName = null;
            _productVersion = null;
            _recognitionLanguage = null;

            _isInitialized = false;

            if (_serviceDefinitionsGatherer != null)
            {
                RecognitionFactory.ReleaseServiceDefinitionsGatherer(_serviceDefinitionsGatherer);
                _serviceDefinitionsGatherer = null;
            }

            return true;
        }

        /// <summary>
        /// Requests a gatherer only when none is held, using whatever product values are stored at
        /// that moment, so after Destroy the next Enable requests a fresh one. The return value
        /// reflects only the audio setup.
        /// </summary>
        public override bool Enable(string microphoneId)
        {
            bool enabled = base.Enable(microphoneId);

            if (_serviceDefinitionsGatherer == null)
            {
                _serviceDefinitionsGatherer = RecognitionFactory.GetKeyServiceDefinitionsGatherer(_productName, _productVersion, _recognitionLanguage);
            }

            return enabled;
        }

        /// <summary>
        /// Drops the audio configuration and then stops and disposes the recognizer; the gatherer
        /// is kept.
        /// </summary>
        public override bool Disable()
        {
            bool result = base.Disable();

            DestroySpeechRecognizer();

            return result;
        }

        /// <summary>
        /// Returns true at once when a recognizer exists, so a different definition has no effect
        /// until Disable clears the recognizer.
        /// </summary>
        bool CreateSpeechRecognizer(SpeechEndpointServiceDefinition speechEndpointServiceDefinition)
        {
            if (_speechRecognizer != null)
            {
                return true;
            }

            if (AudioConfig == null)
            {
                Logging.FSLogFatal(LogSpeechControl.General, "Failed to create speech recognizer, missing audio configuration.");
                return false;
            }

            if (speechEndpointServiceDefinition == null)
            {
                Logging.FSLogFatal(LogSpeechControl.General, "Failed to create speech recognizer, missing service definitions.");
                return false;
            }

            Logging.FSLogInformation(LogSpeechControl.General, "SpeechConnection Enable" +
                                                                " - KeyRegion: " + speechEndpointServiceDefinition.subscriptionKeyRegion);
            // Uses the subscription key and region from the gathered definition, together with the
            // language stored by Initialize.
            SpeechConfig speechConfig = SpeechConfig.FromSubscription(speechEndpointServiceDefinition.subscriptionKey,
                speechEndpointServiceDefinition.subscriptionKeyRegion);
            speechConfig.SpeechRecognitionLanguage = _recognitionLanguage;

            try
            {
                _speechRecognizer = new SpeechRecognizer(speechConfig, AudioConfig);
            }
            catch (Exception ex)
            {
                ExceptionLogging.Log("Exception", ex);

                DestroySpeechRecognizer();

                return false;
            }

            // Handlers are attached only after construction has succeeded.
            SubscribeSpeechRecognizerEvents();

            return true;
        }

        /// <summary>
        /// Blocks until the stop completes and then disposes the recognizer; exceptions are logged,
        /// and the field is cleared either way.
        /// </summary>
        void DestroySpeechRecognizer()
        {
            if (_speechRecognizer != null)
            {
                UnsubscribeSpeechRecognizerEvents();

                try
                {
                    StopRecognizeOnceAsync().Wait();
                    _speechRecognizer.Dispose();
                }
                catch (Exception ex)
                {
                    ExceptionLogging.Log("Exception", ex);
                }

                _speechRecognizer = null;
            }
        }

        /// <summary>
        /// Failure paths raise SpeechRecognitionCanceled once, at the end of this method. A missing
        /// gatherer or definition gives MissingServiceDefinitions, and a recognizer that could not
        /// be created or an exception gives RuntimeError. A Canceled result raises no event from
        /// this method.
        /// </summary>
        public async Task RecognizeOnceAsync()
        {
            CancellationErrors cancellationError = CancellationErrors.NoError;

            if (_speechRecognizer == null)
            {
                // A null gatherer, as when Enable has not run, is treated the same as a missing
                // definition.
                SpeechEndpointServiceDefinition definition = _serviceDefinitionsGatherer?.GetSpeechServiceDefinition();
                // ReSharper disable once ConditionIsAlwaysTrueOrFalse
                if (definition == null)
                {
                    Logging.FSLogFatal(LogSpeechControl.General, "No Speech definitions found anywhere.");
                    cancellationError = CancellationErrors.MissingServiceDefinitions;
                }
                else
                {
                    CreateSpeechRecognizer(definition);
                }
            }

            if (cancellationError == CancellationErrors.NoError)
            {
                if (_speechRecognizer != null)
                {
                    try
                    {
                        // Awaits a single recognition; its results reach listeners through the
                        // subscribed callbacks.
                        if ((await _speechRecognizer.RecognizeOnceAsync().ConfigureAwait(false)).Reason == ResultReason.Canceled)
                        {
                            // Renew the recognizer once its canceled recognition has ended, not in its own callback.
                            string microphoneId = MicrophoneId;
                            // Disable clears MicrophoneId, so the id is saved first. Enable then
                            // builds a new AudioConfig for the same microphone, and the next call
                            // recreates the recognizer.
                            Disable();
                            Enable(microphoneId);
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionLogging.Log("Exception", ex);
                        cancellationError = CancellationErrors.RuntimeError;
                    }
                }
                else
                {
                    cancellationError = CancellationErrors.RuntimeError;
                }
            }

            if (cancellationError != CancellationErrors.NoError)
            {
                SpeechRecognitionCanceled?.Invoke(this, new RecognitionCanceledEventArgs(cancellationError));
            }
        }

        /// <summary>
        /// Asks the recognizer to stop continuous recognition; any exception is logged and
        /// swallowed.
        /// </summary>
        public async Task StopRecognizeOnceAsync()
        {
            if (_speechRecognizer != null)
            {
                try
                {
                    await _speechRecognizer.StopContinuousRecognitionAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    ExceptionLogging.Log("Exception", ex);
                }
            }
        }

        public bool IsRecognizing()
        {
            return _isRecognizing;
        }

        /// <summary>
        /// Removing the handlers first means none is ever attached twice.
        /// </summary>
        void SubscribeSpeechRecognizerEvents()
        {
            UnsubscribeSpeechRecognizerEvents();

            if (_speechRecognizer != null)
            {
                _speechRecognizer.SpeechStartDetected += OnSpeechRecognizerSpeechStartDetected;
                _speechRecognizer.SpeechEndDetected += OnSpeechRecognizerSpeechEndDetected;
                _speechRecognizer.Recognizing += OnSpeechRecognizerRecognizing;
                _speechRecognizer.Recognized += OnSpeechRecognizerRecognized;
                _speechRecognizer.Canceled += OnSpeechRecognizerCanceled;
                _speechRecognizer.SessionStarted += OnSpeechRecognizerSessionStarted;
                _speechRecognizer.SessionStopped += OnSpeechRecognizerSessionStopped;
            }
        }

        void UnsubscribeSpeechRecognizerEvents()
        {
            if (_speechRecognizer != null)
            {
                _speechRecognizer.SpeechStartDetected -= OnSpeechRecognizerSpeechStartDetected;
                _speechRecognizer.SpeechEndDetected -= OnSpeechRecognizerSpeechEndDetected;
                _speechRecognizer.Recognizing -= OnSpeechRecognizerRecognizing;
                _speechRecognizer.Recognized -= OnSpeechRecognizerRecognized;
                _speechRecognizer.Canceled -= OnSpeechRecognizerCanceled;
                _speechRecognizer.SessionStarted -= OnSpeechRecognizerSessionStarted;
                _speechRecognizer.SessionStopped -= OnSpeechRecognizerSessionStopped;
            }
        }

        #endregion

        #region Private functions

        /// <summary>
        /// Blank messages are skipped.
        /// </summary>
        void DebugOutputString(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }

            Logging.FSLog(LogSpeechControl.General, message);
        }
        #endregion

        #region Callbacks

        /// <summary>
        /// Sets the flag before listeners are notified, so IsRecognizing is already true inside
        /// their handlers.
        /// </summary>
        void OnSpeechRecognizerSessionStarted(object sender, SessionEventArgs e)
        {
            _isRecognizing = true;

            DebugOutputString("OnSpeechRecognizerSessionStarted: " + e);

            SessionStarted?.Invoke(sender, EventArgs.Empty);
        }

        void OnSpeechRecognizerSessionStopped(object sender, SessionEventArgs e)
        {
            _isRecognizing = false;

            DebugOutputString("OnSpeechRecognizerSessionStopped: " + e);

            SessionStopped?.Invoke(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Clears the recognizing flag and maps the SDK error code to CancellationErrors; a null
        /// event is treated as a runtime error.
        /// </summary>
        void OnSpeechRecognizerCanceled(object sender, SpeechRecognitionCanceledEventArgs e)
        {
            _isRecognizing = false;

            DebugOutputString("OnSpeechRecognizerCanceled: " + e?.ErrorDetails + e);

            CancellationErrors cancellationError = CancellationErrorCodeConverter.ToCancellationErrors(e?.ErrorCode ?? CancellationErrorCode.RuntimeError);

            SpeechRecognitionCanceled?.Invoke(sender, new RecognitionCanceledEventArgs(cancellationError));
        }

        /// <summary>
        /// Events without a result are dropped. Listeners receive this connection as the sender,
        /// while the session, detection and cancel events pass on the SDK's sender.
        /// </summary>
        void OnSpeechRecognizerRecognized(object sender, SpeechRecognitionEventArgs e)
        {
            DebugOutputString("OnSpeechRecognizerRecognized: " + e);

            if (e?.Result is not { } result)
            {
                return;
            }

            SpeechRecognized?.Invoke(this, new RecognizedTextEventArgs(result.Text, result.Duration));
        }

        /// <summary>
        /// Partial hypotheses are forwarded the same way as final results.
        /// </summary>
        void OnSpeechRecognizerRecognizing(object sender, SpeechRecognitionEventArgs e)
        {
            DebugOutputString("OnSpeechRecognizerRecognizing: " + e);

            if (e?.Result is not { } result)
            {
                return;
            }

            SpeechRecognizing?.Invoke(this, new RecognizedTextEventArgs(result.Text, result.Duration));
        }

        /// <summary>
        /// Passes the SDK event arguments through unchanged as plain EventArgs.
        /// </summary>
        void OnSpeechRecognizerSpeechStartDetected(object sender, RecognitionEventArgs e)
        {
            DebugOutputString("OnSpeechRecognizerSpeechStartDetected: " + e);

            SpeechStartDetected?.Invoke(sender, e);
        }

        void OnSpeechRecognizerSpeechEndDetected(object sender, RecognitionEventArgs e)
        {
            DebugOutputString("OnSpeechRecognizerSpeechEndDetected: " + e);

            SpeechEndDetected?.Invoke(sender, e);
        }
        #endregion
    }
}
