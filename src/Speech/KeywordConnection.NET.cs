/*
 * Runs keyword spotting with the Speech SDK's KeywordRecognizer on the microphone configured by
 * the base class. Initialize reads Keywords.xml beside the executing assembly into a map from
 * keyword name to model file. StartKeywordRecognitionAsync needs Enable to have set the audio
 * configuration; it then creates the recognizer lazily, loads the named model and starts one
 * recognition pass. Each recognized pass, and each pass canceled without an error, starts the next
 * one from its callback, so listening continues until StopKeywordRecognitionAsync or Disable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using System.Threading.Tasks;

using VoiceAssistant.Shared;

using Microsoft.CognitiveServices.Speech;
using Logging = FSLogging.Logging;
using Recognition.Interfaces;

namespace Recognition.Speech
{
    class KeywordConnection : AudioRecognizerBase, IKeywordRecognition, IDisposable
    {
        /// <summary>
        /// Keyword models and their configuration file live in this subfolder of the directory that
        /// holds the executing assembly; see LoadKeyWords.
        /// </summary>
        const string _keywordsDir = "Keywords";
        const string _keywordsConfigFile = "Keywords.xml";

        bool _isInitialized = false;

        KeywordRecognizer _keywordRecognizer;
        KeywordRecognitionModel _keywordRecognitionModel;
        /// <summary>
        /// Maps each keyword name to its model file name relative to _keywordsPath; the first entry
        /// for a repeated name wins.
        /// </summary>
        readonly Dictionary<string, string> _keywordList = new Dictionary<string, string>();
        /// <summary>
        /// Set by LoadKeyWords and left null when the configuration file is missing, which makes
        /// StartKeywordRecognitionAsync return without starting.
        /// </summary>
        string _keywordsPath;

        bool _disposed = false;

        public event EventHandler<RecognitionCanceledEventArgs> KeywordRecognitionCanceled;
        public event EventHandler<RecognizedTextEventArgs> KeywordRecognized;

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
            // Suppress finalization
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Managed cleanup runs only when disposing is true, and the flag makes repeated calls do
        /// nothing. Destroy clears the keyword map before the model and the recognizer are
        /// disposed.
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
                _keywordRecognitionModel?.Dispose();
                _keywordRecognizer?.Dispose();
            }

            _disposed = true;
        }

        #endregion

        #region IKeywordRecognition implementation

        /// <summary>
        /// Loads the keyword map only on the first call and returns true even when LoadKeyWords
        /// fails. In that case the map stays empty, so every later start is rejected as an
        /// unexpected keyword.
        /// </summary>
        public bool Initialize()
        {
            if (!_isInitialized)
            {
                LoadKeyWords();

                _isInitialized = true;
            }

            return _isInitialized;
        }

        /// <summary>
        /// Clears the keyword map so the next Initialize reloads it; the recognizer and model are
        /// left for Disable or Dispose to release.
        /// </summary>
        public bool Destroy()
        {
            _keywordList.Clear();

            _isInitialized = false;

            return true;
        }

        /// <summary>
        /// Returns a copy of the keyword names, so callers cannot change the map; an empty map
        /// gives an empty array.
        /// </summary>
        public String[] GetAllKeywords()
        {
            String[] keywordArray = new string[_keywordList.Keys.Count];
            _keywordList.Keys.CopyTo(keywordArray, 0);
            return keywordArray;
        }

        /// <summary>
        /// Clears the audio configuration first and then tears down the model and recognizer, so a
        /// later start needs a new Enable.
        /// </summary>
        public override bool Disable()
        {
            bool result = base.Disable();

            DestroyKeywordRecognizer();

            return result;
        }

        /// <summary>
        /// Creates the recognizer at most once per Enable cycle, bound to the current AudioConfig.
        /// Returns false when Enable has not run or when construction throws.
        /// </summary>
        bool CreateKeywordRecognizer()
        {
            if (_keywordRecognizer != null)
            {
                return true;
            }

            if (AudioConfig == null)
            {
                Logging.FSLogFatal(LogSpeechControl.General, "Failed to create keyword recognizer, missing audio configuration.");
                return false;
            }

            try
            {
                _keywordRecognizer = new KeywordRecognizer(AudioConfig);
            }
            catch (Exception ex)
            {
                ExceptionLogging.Log("Exception", ex);

                DestroyKeywordRecognizer();

                return false;
            }

            return true;
        }

        /// <summary>
        /// Disposes the model and recognizer and nulls both, detaching the callbacks first so no
        /// event reaches a recognizer that is being torn down.
        /// </summary>
        void DestroyKeywordRecognizer()
        {
            _keywordRecognitionModel?.Dispose();
            _keywordRecognitionModel = null;

            if (_keywordRecognizer != null)
            {
                UnsubscribeKeywordRecognizerEvents();

                _keywordRecognizer.Dispose();
                _keywordRecognizer = null;
            }
        }

        /// <summary>
        /// Each failed check logs and returns without raising KeywordRecognitionCanceled, so
        /// callers get no event when the name, configuration or model file is missing.
        /// </summary>
        public async Task StartKeywordRecognitionAsync(String keywordName)
        {
            // The result is ignored; the null check below covers a failed creation.
            CreateKeywordRecognizer();

            if (_keywordRecognizer != null)
            {
                // Rejects a null name and any name that was not loaded from Keywords.xml.
                if (keywordName is not { } kwName || !_keywordList.ContainsKey(kwName))
                {
                    Logging.FSLogFatal(LogSpeechControl.General, "Unexepcted keyword.", keywordName);
                    return;
                }

                // ReSharper disable once ConditionIsAlwaysTrueOrFalse
                if (string.IsNullOrWhiteSpace(_keywordsPath))
                {
                    // Reached when LoadKeyWords found no configuration file and left _keywordsPath
                    // null; the method returns without logging.
                    return;
                }

                // For a Keyword element whose File is "kw.table", this yields the assembly
                // directory joined with Keywords/kw.table.
                string keywordFile = Path.Combine(_keywordsPath, _keywordList[kwName]);

                if (!File.Exists(keywordFile))
                {
                    Logging.FSLogFatal(LogSpeechControl.General, "Keyword file does not exist.", keywordFile);
                    return;
                }

                // A non-null model marks keyword recognition as started for
                // IsKeywordRecognitionStarted and lets the restart callbacks run.
                _keywordRecognitionModel = KeywordRecognitionModel.FromFile(keywordFile);

                if (_keywordRecognitionModel == null)
                {
                    Logging.FSLogFatal(LogSpeechControl.General, "KeywordRecognitionModel.FromFile() returns null.", keywordFile);
                    return;
                }

                // Completes when this single recognition pass ends, not when listening stops; the
                // callbacks start each following pass.
                await InternalStartKeywordRecognizeAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Clearing the model before stopping turns any restart attempted by a callback already in
        /// flight into a no-op in InternalStartKeywordRecognizeAsync.
        /// </summary>
        public async Task StopKeywordRecognitionAsync()
        {
            if (_keywordRecognizer != null &&
                _keywordRecognitionModel != null)
            {
                _keywordRecognitionModel = null;

                await InternalStopKeywordRecognitionAsync().ConfigureAwait(false);
            }
        }

        public bool IsKeywordRecognitionStarted()
        {
            return _keywordRecognitionModel != null;
        }

        /// <summary>
        /// Subscribes the callbacks and waits for one keyword detection. On an exception it
        /// unsubscribes again. It does nothing once a stop has cleared the model.
        /// </summary>
        async Task InternalStartKeywordRecognizeAsync()
        {
            if (_keywordRecognizer != null &&
                _keywordRecognitionModel != null)
            {
                SubscribeKeywordRecognizerEvents();

                try
                {
                    await _keywordRecognizer.RecognizeOnceAsync(_keywordRecognitionModel).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    ExceptionLogging.Log("StartKeywordRecognizeAsync", ex);

                    UnsubscribeKeywordRecognizerEvents();
                }
            }
        }

        /// <summary>
        /// Unsubscribes before stopping, so a cancel raised by the stop cannot trigger a restart;
        /// any exception from the stop is only logged.
        /// </summary>
        async Task InternalStopKeywordRecognitionAsync()
        {
            if (_keywordRecognizer != null)
            {
                UnsubscribeKeywordRecognizerEvents();

                try
                {
                    await _keywordRecognizer.StopRecognitionAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    ExceptionLogging.Log("StopKeywordRecognitionAsync", ex);
                }
            }
        }

        /// <summary>
        /// Removing the handlers first keeps each one attached only once, since every restart pass
        /// subscribes again.
        /// </summary>
        void SubscribeKeywordRecognizerEvents()
        {
            UnsubscribeKeywordRecognizerEvents();

            if (_keywordRecognizer != null)
            {
                _keywordRecognizer.Recognized += OnKeywordRecognizerRecognized;
                _keywordRecognizer.Canceled += OnKeywordRecognizerCanceled;
            }
        }

        void UnsubscribeKeywordRecognizerEvents()
        {
            if (_keywordRecognizer != null)
            {
                _keywordRecognizer.Recognized -= OnKeywordRecognizerRecognized;
                _keywordRecognizer.Canceled -= OnKeywordRecognizerCanceled;
            }
        }

        #endregion

        #region Private functions

        /// <summary>
        /// Returns false when the configuration file is missing, cannot be loaded or has no root
        /// element; _keywordsPath is cleared only when the file is missing.
        /// </summary>
        bool LoadKeyWords()
        {
            _keywordList.Clear();

            // The null-forgiving operator assumes the executing assembly has a file location.
            _keywordsPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!, _keywordsDir);

            string keywordsFile = Path.Combine(_keywordsPath, _keywordsConfigFile);
            if (!File.Exists(keywordsFile))
            {
                Logging.FSLogFatal(LogSpeechControl.General, "Keywords configuration file does not exist. ", keywordsFile);

                _keywordsPath = null;
                return false;
            }

            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(keywordsFile);
            }
            catch (Exception e)
            {
                Logging.FSLogFatal(LogSpeechControl.General, "Keywords configuration file is not loaded", e.ToString());

                return false;
            }
            if (doc.DocumentElement is not { } docElement)
            {
                return false;
            }

            // Matches Keyword elements under any Keywords element in the document, for example a
            // Keywords root holding Keyword elements with Name and File attributes.
            XmlNodeList nodeList = docElement.SelectNodes("//Keywords/Keyword");
            foreach (XmlNode nextNode in nodeList)
            {
                XmlNode attributeName = nextNode.Attributes?.GetNamedItem("Name");
                XmlNode attributeFile = nextNode.Attributes?.GetNamedItem("File");

                string strName = attributeName?.Value;
                string strFile = attributeFile?.Value;
                // Skips entries with a blank Name or File and keeps the first File given for a
                // repeated Name.
                if (!string.IsNullOrWhiteSpace(strName) &&
                    !string.IsNullOrWhiteSpace(strFile) && !_keywordList.ContainsKey(strName))
                {
                    _keywordList.Add(strName, strFile);
                }
            }

            return true;
        }

        /// <summary>
        /// Blank messages are not logged.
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
        /// Starts the next pass without awaiting it, before notifying listeners, so detection
        /// continues while their handlers run. Missing event data gives null text and a zero
        /// duration.
        /// </summary>
        void OnKeywordRecognizerRecognized(Object sender, KeywordRecognitionEventArgs e)
        {
            DebugOutputString("OnKeywordRecognizerRecognized: " + e);

            // Restart keyword recognition.
            InternalStartKeywordRecognizeAsync();

            RecognizedTextEventArgs arg = new RecognizedTextEventArgs(e?.Result?.Text, e?.Result?.Duration ?? TimeSpan.Zero);
            KeywordRecognized?.Invoke(sender, arg);
        }

        void OnKeywordRecognizerCanceled(Object sender, SpeechRecognitionCanceledEventArgs e)
        {
            DebugOutputString("OnKeywordRecognizerCanceled: " + e?.ErrorDetails + e);

            // Restart keyword recognition.
            if (e is not { ErrorCode: not CancellationErrorCode.NoError })
            {
                // Restarts only when e is null or reports NoError; a real error ends listening,
                // and listeners still receive the mapped error below.
                InternalStartKeywordRecognizeAsync();
            }

            // A null event is reported as a runtime error.
            CancellationErrors cancellationError = CancellationErrorCodeConverter.ToCancellationErrors(e?.ErrorCode ?? CancellationErrorCode.RuntimeError);

            KeywordRecognitionCanceled?.Invoke(sender, new RecognitionCanceledEventArgs(cancellationError));
        }
        #endregion
    }
}
