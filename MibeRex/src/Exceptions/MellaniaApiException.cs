/*
 * Exception wrapping an ApiError; its message is the error's message.
 */
using System;
using MibeRex.Responses;

namespace MibeRex.Exceptions
{
    public class MellaniaApiException : Exception
    {
        /// <summary>
        /// Code 201 gives 201 / 100 = 2, so it counts as customer friendly; 400 gives 4.
        /// </summary>
        public ApiError Error { get; private set; }

        // 2xx error codes represent customer-friendly error messages
        public bool IsCustomerFriendlyError => ((int) Error.Code / 100) == 2;

        /// <summary>
        /// A null error throws here, since its Message is read before the body runs.
        /// </summary>
        public MellaniaApiException(ApiError error) : base(error.Message)
        {
            Error = error;
        }
    }
}
