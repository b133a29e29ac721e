// Stand-in for the Speech SDK's on-device keyword spotting (Microsoft.CognitiveServices.Speech), which no served
// package can do here. The keyword of a model is its file's name; the recognizer listens to its text microphone
// line by line until a line holds the keyword.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CognitiveServices.Speech.Audio;

namespace Microsoft.CognitiveServices.Speech
{
    /// <summary>
    /// A keyword model: the keyword is the model file's name without its extension.
    /// </summary>
    public class KeywordRecognitionModel : IDisposable
    {
        KeywordRecognitionModel(string keyword)
        {
            Keyword = keyword;
        }

        public static KeywordRecognitionModel FromFile(string fileName) => new KeywordRecognitionModel(Path.GetFileNameWithoutExtension(fileName));

        internal string Keyword { get; }

        /// <summary>
        /// Disposing does nothing here, while the SDK's model releases what it loaded.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Spots a keyword, raising its events from a background task.
    /// </summary>
    public class KeywordRecognizer : IDisposable
    {
        readonly AudioConfig _audioConfig;
        CancellationTokenSource _stop = new CancellationTokenSource();

        public event EventHandler<KeywordRecognitionEventArgs> Recognized;
        /// <summary>
        /// This stub never raises Canceled, while the real recognizer raises it when keyword
        /// recognition fails.
        /// </summary>
        public event EventHandler<SpeechRecognitionCanceledEventArgs> Canceled;

        /// <summary>
        /// Throws when the microphone can't be opened.
        /// </summary>
        public KeywordRecognizer(AudioConfig audioConfig)
        {
            _audioConfig = audioConfig;
            _audioConfig.Open();
        }

        /// <summary>
        /// Listens until a line holds the keyword, or until recognition is stopped.
        /// </summary>
        public Task<KeywordRecognitionResult> RecognizeOnceAsync(KeywordRecognitionModel model)
        {
            var stop = new CancellationTokenSource();
            _stop = stop;

            return Task.Run(async () =>
            {
                var stopwatch = Stopwatch.StartNew();
                while (!stop.IsCancellationRequested)
                {
                    string line = _audioConfig.Listen();
                    if (line == null)
                    {
                        // Nothing to hear yet
                        await Task.Delay(50).ConfigureAwait(false);
                    }
                    else if (!stop.IsCancellationRequested && line.Contains(model.Keyword, StringComparison.OrdinalIgnoreCase))
                    {
                        var result = new KeywordRecognitionResult(ResultReason.RecognizedKeyword, model.Keyword, stopwatch.Elapsed);
                        Recognized?.Invoke(this, new KeywordRecognitionEventArgs(result));
                        return result;
                    }
                }
                return new KeywordRecognitionResult(ResultReason.NoMatch, string.Empty, stopwatch.Elapsed);
            });
        }

        public Task StopRecognitionAsync()
        {
            _stop.Cancel();
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            _stop.Cancel();
        }
    }
}
