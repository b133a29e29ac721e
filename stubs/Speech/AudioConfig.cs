// Stand-in for the Speech SDK's audio input (Microsoft.CognitiveServices.Speech.Audio), which is not served here.
// Its microphone hears text, not sound: a microphone is a text file, one utterance a line, and the default
// microphone is the lines typed on standard input, kept once for the process. Each AudioConfig hears its device
// from the first line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Microsoft.CognitiveServices.Speech.Audio
{
    /// <summary>
    /// The microphone a recognizer listens to.
    /// </summary>
    public sealed class AudioConfig
    {
        static readonly List<string> _typedLines = new List<string>();
        static Thread _typing;
        static bool _typingEnded;

        readonly string _deviceName;
        TextReader _reader;
        int _typedLinesHeard;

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
            if (_deviceName == null)
            {
                lock (_typedLines)
                {
                    if (_typing == null)
                    {
                        _typing = new Thread(KeepTypedLines) { IsBackground = true };
                        _typing.Start();
                    }
                }
                return;
            }

            lock (this)
            {
                _reader ??= new StreamReader(new FileStream(_deviceName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            }
        }

        /// <summary>
        /// The next utterance heard, or null when there is nothing left to hear. The default microphone waits until
        /// the next line has been typed. The recognizers open the microphone first.
        /// </summary>
        internal string Listen()
        {
            if (_deviceName != null)
            {
                lock (this)
                {
                    return _reader.ReadLine();
                }
            }

            lock (_typedLines)
            {
                while (_typedLinesHeard == _typedLines.Count && !_typingEnded)
                {
                    Monitor.Wait(_typedLines);
                }
                return _typedLinesHeard < _typedLines.Count ? _typedLines[_typedLinesHeard++] : null;
            }
        }

        static void KeepTypedLines()
        {
            string line;
            do
            {
                line = Console.In.ReadLine();
                lock (_typedLines)
                {
                    if (line == null)
                    {
                        _typingEnded = true;
                    }
                    else
                    {
                        _typedLines.Add(line);
                    }
                    Monitor.PulseAll(_typedLines);
                }
            }
            while (line != null);
        }
    }
}
