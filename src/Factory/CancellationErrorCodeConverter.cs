/*
 * Translates each Speech SDK cancellation error code into the matching CancellationErrors value of
 * the recognition interfaces, so callers outside the SDK see one error type. A single switch does
 * the work: nine codes map one-to-one, and RuntimeError plus anything unlisted collapse into the
 * generic CancellationError.
 */
using Recognition.Interfaces;
using Microsoft.CognitiveServices.Speech;

namespace Recognition
{
    static class CancellationErrorCodeConverter
    {
        /// <summary>
        /// Converts the sdk cancellation errors to recognition cancellation errors
        /// </summary>
        /// <param name="errorCode"></param>
        /// <returns></returns>
        public static CancellationErrors ToCancellationErrors(CancellationErrorCode errorCode)
        {
            // Starts at the generic CancellationError, the same value the default branch yields,
            // so the result is that value unless a listed case replaces it.
            CancellationErrors error = CancellationErrors.CancellationError;
            switch (errorCode)
            {
                case CancellationErrorCode.NoError:
                    {
                        error = CancellationErrors.NoError;
                        break;
                    }
                case CancellationErrorCode.AuthenticationFailure:
                    {
                        error = CancellationErrors.AuthenticationFailure;
                        break;
                    }
                // The SDK's BadRequest is reported under the differently named
                // BadRequestParameters.
                case CancellationErrorCode.BadRequest:
                    {
                        error = CancellationErrors.BadRequestParameters;
                        break;
                    }
                case CancellationErrorCode.TooManyRequests:
                    {
                        error = CancellationErrors.TooManyRequests;
                        break;
                    }
                case CancellationErrorCode.Forbidden:
                    {
                        error = CancellationErrors.Forbidden;
                        break;
                    }
                case CancellationErrorCode.ConnectionFailure:
                    {
                        error = CancellationErrors.ConnectionFailure;
                        break;
                    }
                case CancellationErrorCode.ServiceTimeout:
                    {
                        error = CancellationErrors.ServiceTimeout;
                        break;
                    }
                case CancellationErrorCode.ServiceError:
                    {
                        error = CancellationErrors.ServiceError;
                        break;
                    }
                case CancellationErrorCode.ServiceUnavailable:
                    {
                        error = CancellationErrors.ServiceUnavailable;
                        break;
                    }
                // RuntimeError has no specific counterpart, so it shares the default branch; any
                // enum value not named above, including a cast of an undefined integer such as
                // (CancellationErrorCode)999, also ends here and returns CancellationError.
                case CancellationErrorCode.RuntimeError:
                default:
                    {
                        error = CancellationErrors.CancellationError;
                        break;
                    }
            }
            // Unknown input does not throw; every path through the switch returns some
            // CancellationErrors value.
            return error;
        }
    }
}
