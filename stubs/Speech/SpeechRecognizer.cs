// Stand-in for the Speech SDK's speech recognizer (Microsoft.CognitiveServices.Speech), which is not served here.
// Speech-to-text is Azure's service; this recognizer hears the next line of its text microphone as the utterance.
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Microsoft.CognitiveServices.Speech.Audio;

namespace Microsoft.CognitiveServices.Speech
{
    /// <summary>
    /// Recognizes one utterance at a time, raising its events from a background task.
    /// </summary>
    public class SpeechRecognizer : IDisposable
    {
        readonly SpeechConfig _speechConfig;
        readonly AudioConfig _audioConfig;
        bool _disposed;

        public event EventHandler<SessionEventArgs> SessionStarted;
        public event EventHandler<SessionEventArgs> SessionStopped;
        public event EventHandler<RecognitionEventArgs> SpeechStartDetected;
        public event EventHandler<RecognitionEventArgs> SpeechEndDetected;
        public event EventHandler<SpeechRecognitionEventArgs> Recognizing;
        public event EventHandler<SpeechRecognitionEventArgs> Recognized;
        public event EventHandler<SpeechRecognitionCanceledEventArgs> Canceled;

        /// <summary>
        /// Throws when the microphone can't be opened.
        /// </summary>
        public SpeechRecognizer(SpeechConfig speechConfig, AudioConfig audioConfig)
        {
            _speechConfig = speechConfig;
            _audioConfig = audioConfig;
            _audioConfig.Open();
        }

        public Task<SpeechRecognitionResult> RecognizeOnceAsync()
        {
            return Task.Run(() =>
            {
                SessionStarted?.Invoke(this, new SessionEventArgs());
                SpeechRecognitionResult result;

                // Any non-empty key and region pass here; the real service checks the key and
                // cancels with AuthenticationFailure when it is wrong.
                if (string.IsNullOrEmpty(_speechConfig.SubscriptionKey) || string.IsNullOrEmpty(_speechConfig.Region))
                {
                    var canceled = new SpeechRecognitionCanceledEventArgs(CancellationErrorCode.AuthenticationFailure, "No subscription key or region.");
                    Canceled?.Invoke(this, canceled);
                    result = canceled.Result;
                }
                else
                {
                    var stopwatch = Stopwatch.StartNew();
                    string text = _audioConfig.Listen();
                    if (string.IsNullOrWhiteSpace(text))
                    {
                        // No match: nothing heard
                        result = new SpeechRecognitionResult(ResultReason.NoMatch, string.Empty, stopwatch.Elapsed);
                    }
                    else
                    {
                        SpeechStartDetected?.Invoke(this, new RecognitionEventArgs());
                        string[] words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 1; i <= words.Length; i++)
                        {
                            Recognizing?.Invoke(this, new SpeechRecognitionEventArgs(new SpeechRecognitionResult(ResultReason.RecognizingSpeech, string.Join(' ', words, 0, i), stopwatch.Elapsed)));
                        }
                        result = new SpeechRecognitionResult(ResultReason.RecognizedSpeech, text.Trim(), stopwatch.Elapsed);
                    }
                    Recognized?.Invoke(this, new SpeechRecognitionEventArgs(result));
                    if (result.Text.Length > 0)
                    {
                        SpeechEndDetected?.Invoke(this, new RecognitionEventArgs());
                    }
                }

                // A recognizer disposed in one of its own events can't end its session
                ObjectDisposedException.ThrowIf(_disposed, this);
                SessionStopped?.Invoke(this, new SessionEventArgs());
                return result;
            });
        }

        /// <summary>
        /// A recognition runs to the end of its utterance; there is nothing more to stop.
        /// </summary>
        public Task StopContinuousRecognitionAsync() => Task.CompletedTask;

        public void Dispose()
        {
            _disposed = true;
        }
    }
}
