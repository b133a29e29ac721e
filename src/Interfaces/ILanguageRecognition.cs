/*
 * Declares prediction for a text message: Initialize takes product, version and language, and
 * GetPredictionAsync returns the prediction. Events report start, stop and cancellation; the
 * example initializes, predicts once and destroys.
 */
using System;
using System.Threading.Tasks;

namespace Recognition.Interfaces
{
    /// <summary>
    /// Language understanding of an utterance.
    /// </summary>
    public interface ILanguageRecognition
    {
        event EventHandler LanguageRecognitionStarted;
        event EventHandler LanguageRecognitionStopped;
        event EventHandler<RecognitionCanceledEventArgs> LanguageRecognitionCanceled;

        bool Initialize(string productName, Version productVersion, string predictionLanguage);

        bool Destroy();

        Task<ILanguageRecognitionResponse> GetPredictionAsync(string message, bool log);

        bool IsRecognizing();
    }
}
