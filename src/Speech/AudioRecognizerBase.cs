/*
 * Holds the microphone audio configuration used by the recognizers that derive from it. Enable
 * builds an AudioConfig once and keeps it until Disable clears both it and the microphone id.
 * IsEnabled reports whether a configuration is currently held.
 */
using Microsoft.CognitiveServices.Speech.Audio;
using Logging = FSLogging.Logging;
using VoiceAssistant.Shared;

namespace Recognition.Speech
{
    class AudioRecognizerBase
    {
        protected string MicrophoneId { get; private set; }

        protected AudioConfig AudioConfig { get; private set; }

        public virtual bool Enable(string microphoneId)
        {
            // A second Enable call keeps the first configuration, ignores the new microphone id
            // and still returns true.
            if (AudioConfig != null)
            {
                Logging.FSLogInformation(LogSpeechControl.General, "AudioRecognizerBase - already enabled");
                return true;
            }

            MicrophoneId = microphoneId;

            // A null, empty or whitespace id selects the default microphone; any other id is
            // passed to the Speech SDK as a device id.
            AudioConfig = string.IsNullOrWhiteSpace(microphoneId) ? AudioConfig.FromDefaultMicrophoneInput() : AudioConfig.FromMicrophoneInput(microphoneId);

            return true;
        }

        public virtual bool Disable()
        {
            MicrophoneId = null;

            AudioConfig = null;

            return true;
        }

        public virtual bool IsEnabled()
        {
            return AudioConfig != null;
        }
    }
}
