/*
 * Declares speech to text, with events for the session, speech start and end, cancellation, and
 * the two text events SpeechRecognizing and SpeechRecognized. The example reads only
 * SpeechRecognized, calling Initialize, Enable, RecognizeOnceAsync, Disable and Destroy in that
 * order.
 */
using System;
using System.Threading.Tasks;

namespace Recognition.Interfaces
{
    /// <summary>
    /// Speech to text from a microphone.
    /// </summary>
    public interface ISpeechRecognition
    {
        event EventHandler SessionStarted;
        event EventHandler SessionStopped;
        event EventHandler<RecognitionCanceledEventArgs> SpeechRecognitionCanceled;
        event EventHandler SpeechStartDetected;
        event EventHandler SpeechEndDetected;
        event EventHandler<RecognizedTextEventArgs> SpeechRecognizing;
        event EventHandler<RecognizedTextEventArgs> SpeechRecognized;

        bool Initialize(string productName, Version productVersion, string recognitionLanguage);

        bool Destroy();

        bool Enable(string microphoneId);

        bool Disable();

        bool IsEnabled();

        Task RecognizeOnceAsync();

        Task StopRecognizeOnceAsync();

        bool IsRecognizing();
    }
}
