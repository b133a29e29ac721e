using System;

namespace VoiceAssistant.Shared
{
    public static class ExceptionLogging
    {
        /// <summary>
        /// Logs an exception as an error with the message given.
        /// </summary>
        public static void Log(string message, Exception exception)
        {
            FSLogging.Logging.FSLogError(LogSpeechControl.General, message, exception?.ToString());
        }
    }
}
