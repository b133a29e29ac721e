/*
 * Serializes each record on the caller's thread and appends it on the thread pool. A static lock
 * makes appends from every instance in this process take turns.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace VoiceAssistant.Shared.Diagnostic
{
    /// <summary>
    /// Appends diagnostic records, one JSON line each, to the diagnostics log in the temp folder.
    /// </summary>
    public class DiagnosticLog
    {
        static readonly object _fileLock = new object();

        /// <summary>
        /// The converter writes enums such as RunReason by name, for example
        /// "GetKeyServicesDefinition", rather than as numbers.
        /// </summary>
        static readonly JsonSerializerOptions _options = new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } };

        static readonly string _logFile = Path.Combine(Path.GetTempPath(), "VoiceAssistantDiagnostics.log");

        public Task AddRecordAsync(DiagnosticRecord record)
        {
            // The line is built before Task.Run, so changes made to the record after the call
            // don't reach the file.
            string line = JsonSerializer.Serialize(record, _options) + System.Environment.NewLine;
            return Task.Run(() =>
            {
                // The lock is static, so it orders writes across instances but not across
                // processes.
                lock (_fileLock)
                {
                    File.AppendAllText(_logFile, line);
                }
            });
        }
    }
}
