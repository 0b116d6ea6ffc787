namespace MibeRex.Responses
{
    /// <summary>
    /// A Response object containing a payload and detailed API error, if any, returned from a request to the API.
    /// </summary>
    /// <typeparam name="TPayload">The type of the payload to which the Response refers.</typeparam>
    internal class Response<TPayload>
    {
        /// <summary>
        /// An <see cref="ApiError"/> object containing error information relative to a failed request, if any.
        /// If the request succeeded, this will be <code>null</code>.
        /// </summary>
        public ApiError Error { get; private set; }
        /// <summary>
        /// The payload of the response.  This will no be <code>null</code> for successful requests for which a <see cref="Payload"/>
        /// is expected, however it may be <code>null</code> for failed requests or successful requests without a Payload
        /// associated.
        /// </summary>
        public TPayload Payload { get; private set; }

        /// <summary>
        /// Initializes a new Response containing a payload for a successful response.
        /// </summary>
        /// <param name="payload">Response payload instance.</param>
        public Response(TPayload payload)
        {
            // Error stays null here, and callers treat a null Error as success.
            Payload = payload;
        }

        /// <summary>
        /// Initializes a new Response containing details of a failed response.
        /// </summary>
        /// <param name="error">The error details for the response.</param>
        public Response(ApiError error)
        {
            // Payload keeps its default here, so a failed response must be recognised by Error,
            // not by Payload.
            Error = error;
        }
    }
}
