using System;

namespace Recognition.Interfaces
{
    /// <summary>
    /// Raised when a recognition is canceled, with the reason.
    /// </summary>
    public class RecognitionCanceledEventArgs : EventArgs
    {
        public RecognitionCanceledEventArgs(CancellationErrors cancellationError)
        {
            CancellationError = cancellationError;
        }

        public CancellationErrors CancellationError { get; }
    }
}
