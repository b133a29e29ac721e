// Stand-in for the Speech SDK's audio input (Microsoft.CognitiveServices.Speech.Audio), which is not served here.
// Its microphone hears text, not sound: a microphone is a text file, one utterance a line, and the default
// microphone is the lines typed on standard input. Each AudioConfig hears its device from the first line.
using System;
using System.IO;

namespace Microsoft.CognitiveServices.Speech.Audio
{
    /// <summary>
    /// The microphone a recognizer listens to.
    /// </summary>
    public sealed class AudioConfig
    {
        readonly string _deviceName;
        TextReader _reader;

        AudioConfig(string deviceName)
        {
            _deviceName = deviceName;
        }

        public static AudioConfig FromMicrophoneInput(string deviceName) => new AudioConfig(deviceName);

        public static AudioConfig FromDefaultMicrophoneInput() => new AudioConfig(null);

        /// <summary>
        /// Opens the microphone; throws when it can't be opened.
        /// </summary>
        internal void Open()
        {
            lock (this)
            {
                _reader ??= _deviceName == null ? Console.In : new StreamReader(new FileStream(_deviceName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            }
        }

        /// <summary>
        /// The next utterance heard, or null when there is nothing left to hear. The recognizers open the microphone first.
        /// </summary>
        internal string Listen()
        {
            lock (this)
            {
                return _reader.ReadLine();
            }
        }
    }
}
