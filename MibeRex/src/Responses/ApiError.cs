using System;
using System.Net;
using System.Net.Http;

namespace MibeRex.Responses
{
    /// <summary>
    /// Error details related to a failed request, including the specific error code, the related HTTP response status
    /// and a message describing what happened.
    /// </summary>
    public class ApiError
    {
        /// <summary>
        /// The code representing the specific type of error that occurred.  This will be either an error code common
        /// to all Mellania API requests, such as authentication failure or a general internal error, or an endpoint-specific
        /// error code targeting the failure that occurred.
        /// </summary>
        public ErrorCode Code { get; private set; }
        /// <summary>
        /// A human-readable description of the error that occurred.
        /// </summary>
        public string Message { get; private set; }
        /// <summary>
        /// The endpoint to which the request was sent, for diagnostic purposes.
        /// </summary>
        public Uri RequestUri { get; set; }
        /// <summary>
        /// The HTTP method used for the endpoint to which the request was sent, for diagnostic purposes.
        /// </summary>
        public HttpMethod RequestMethod { get; set; }
        /// <summary>
        /// The HTTP status code from the response received for the related request, for diagnostic purposes.
        /// </summary>
        public HttpStatusCode ResponseStatus { get; set; }

        /// <summary>
        /// Initializes a new <see cref="ApiError"/> instance using the specified values.
        /// </summary>
        /// <param name="code">The code representing the error that occurred.</param>
        /// <param name="message">The human-readable description of the error.</param>
        /// <param name="requestUri">The endpoint to which the related request was sent.</param>
        /// <param name="requestMethod">The HTTP method used by the related request.</param>
        /// <param name="responseStatus">The HTTP status returned for the related request.</param>
        public ApiError(ErrorCode code, string message, Uri requestUri, HttpMethod requestMethod, HttpStatusCode responseStatus)
        {
            // Code and Message are fixed once constructed; the diagnostic request and status
            // fields stay settable.
            Code = code;
            Message = message;
            RequestUri = requestUri;
            RequestMethod = requestMethod;
            ResponseStatus = responseStatus;
        }
    }
}
