/*
 * Carried by RecognitionCanceledEventArgs to the canceled events of the keyword, speech and
 * language recognizers.
 */
namespace Recognition.Interfaces
{
    /// <summary>
    /// Reasons a recognition was canceled.
    /// </summary>
    public enum CancellationErrors
    {
        /// <summary>
        /// NoError is the first member, so it is the enum's default value, 0.
        /// </summary>
        NoError,
        CancellationError,
        AuthenticationFailure,
        BadRequestParameters,
        TooManyRequests,
        Forbidden,
        ConnectionFailure,
        ServiceTimeout,
        ServiceError,
        ServiceUnavailable,
        RuntimeError,
        MissingServiceDefinitions,
        NoServiceDefinitionsFound,
        NoInternetConnection,
        UnspecifiedReason,
    }
}
