/*
 * Declares keyword spotting, whose events report either a spotted keyword's text or a cancellation
 * reason. The example calls Initialize, GetAllKeywords, Enable, StartKeywordRecognitionAsync,
 * StopKeywordRecognitionAsync and Disable, in that order.
 */
using System;
using System.Threading.Tasks;

namespace Recognition.Interfaces
{
    /// <summary>
    /// Keyword spotting on a microphone.
    /// </summary>
    public interface IKeywordRecognition
    {
        event EventHandler<RecognitionCanceledEventArgs> KeywordRecognitionCanceled;
        event EventHandler<RecognizedTextEventArgs> KeywordRecognized;

        bool Initialize();

        bool Destroy();

        string[] GetAllKeywords();

        bool Enable(string microphoneId);

        bool Disable();

        bool IsEnabled();

        Task StartKeywordRecognitionAsync(string keywordName);

        Task StopKeywordRecognitionAsync();

        bool IsKeywordRecognitionStarted();
    }
}
