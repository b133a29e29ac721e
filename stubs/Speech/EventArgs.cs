// Stand-in for the Speech SDK (Microsoft.CognitiveServices.Speech), which is not served here: its results and event arguments.
using System;

namespace Microsoft.CognitiveServices.Speech
{
    /// <summary>
    /// The SDK's cancellation events also carry a Reason property; this stub's canceled arguments
    /// carry only ErrorCode and ErrorDetails, with a Canceled result of empty text and zero
    /// duration.
    /// </summary>
    public enum CancellationErrorCode
    {
        NoError,
        AuthenticationFailure,
        BadRequest,
        TooManyRequests,
        Forbidden,
        ConnectionFailure,
        ServiceTimeout,
        ServiceError,
        ServiceUnavailable,
        RuntimeError,
    }

    public enum ResultReason
    {
        NoMatch,
        RecognizingSpeech,
        RecognizedSpeech,
        RecognizedKeyword,
        Canceled,
    }

    public class SpeechRecognitionResult
    {
        public SpeechRecognitionResult(ResultReason reason, string text, TimeSpan duration)
        {
            Reason = reason;
            Text = text;
            Duration = duration;
        }

        public ResultReason Reason { get; }

        public string Text { get; }

        public TimeSpan Duration { get; }
    }

    public class KeywordRecognitionResult : SpeechRecognitionResult
    {
        public KeywordRecognitionResult(ResultReason reason, string text, TimeSpan duration) : base(reason, text, duration)
        {
        }
    }

    /// <summary>
    /// The SDK's session events carry a SessionId; this stub's carry nothing.
    /// </summary>
    public class SessionEventArgs : EventArgs
    {
    }

    public class RecognitionEventArgs : SessionEventArgs
    {
    }

    public class SpeechRecognitionEventArgs : RecognitionEventArgs
    {
        public SpeechRecognitionEventArgs(SpeechRecognitionResult result)
        {
            Result = result;
        }

        public SpeechRecognitionResult Result { get; }
    }

    public class SpeechRecognitionCanceledEventArgs : SpeechRecognitionEventArgs
    {
        public SpeechRecognitionCanceledEventArgs(CancellationErrorCode errorCode, string errorDetails) : base(new SpeechRecognitionResult(ResultReason.Canceled, string.Empty, TimeSpan.Zero))
        {
            ErrorCode = errorCode;
            ErrorDetails = errorDetails;
        }

        public CancellationErrorCode ErrorCode { get; }

        public string ErrorDetails { get; }
    }

    public class KeywordRecognitionEventArgs : RecognitionEventArgs
    {
        public KeywordRecognitionEventArgs(KeywordRecognitionResult result)
        {
            Result = result;
        }

        public KeywordRecognitionResult Result { get; }
    }
}
