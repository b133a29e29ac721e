/*
 * Maps five levels onto one formatter, so each call writes exactly one Trace line carrying level,
 * category and message. The optional detail, when given, follows the message after a space.
 */
using System.Diagnostics;
using VoiceAssistant.Shared;

namespace FSLogging
{
    /// <summary>
    /// Writes log lines, each with its level and category, to System.Diagnostics.Trace.
    /// </summary>
    public static class Logging
    {
        /// <summary>
        /// The unsuffixed FSLog writes at Verbose level.
        /// </summary>
        public static void FSLog(LogSpeechControl category, string message, string detail = null) => Write("Verbose", category, message, detail);

        public static void FSLogInformation(LogSpeechControl category, string message, string detail = null) => Write("Information", category, message, detail);

        public static void FSLogWarning(LogSpeechControl category, string message, string detail = null) => Write("Warning", category, message, detail);

        public static void FSLogError(LogSpeechControl category, string message, string detail = null) => Write("Error", category, message, detail);

        public static void FSLogFatal(LogSpeechControl category, string message, string detail = null) => Write("Fatal", category, message, detail);

        static void Write(string level, LogSpeechControl category, string message, string detail)
        {
            // FSLogError(General, "Failed", "x") writes "Error [General] Failed x"; a null detail
            // drops the trailing part, but an empty one still leaves a trailing space.
            Trace.WriteLine(detail == null ? $"{level} [{category}] {message}" : $"{level} [{category}] {message} {detail}");
        }
    }
}
