using System;

namespace Recognition.Interfaces
{
    /// <summary>
    /// Raised with the text recognized and the duration of the audio it came from.
    /// </summary>
    public class RecognizedTextEventArgs : EventArgs
    {
        public RecognizedTextEventArgs(string text, TimeSpan duration)
        {
            Text = text;
            Duration = duration;
        }

        public string Text { get; }

        public TimeSpan Duration { get; }
    }
}
