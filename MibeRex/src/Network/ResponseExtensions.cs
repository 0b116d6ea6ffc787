using System;
using System.Threading.Tasks;
using MibeRex.Exceptions;
using MibeRex.Responses;

namespace MibeRex.Network
{
    internal static class ResponseExtensions
    {
        /// <summary>
        /// Turns an error reply into a MellaniaApiException, so callers get the payload or an
        /// exception.
        /// </summary>
        public static async Task<TPayload> Process<TPayload>(this Task<Response<TPayload>> responseTask)
        {
            var response = await responseTask;
            if (response.Error != null)
                throw new MellaniaApiException(response.Error);

            return response.Payload;
        }

        /// <summary>
        /// Unwraps a value from the payload after the error check has passed.
        /// </summary>
        public static async Task<TResponse> Process<TPayload, TResponse>(this Task<Response<TPayload>> responseTask, Func<TPayload, TResponse> unwrapper)
        {
            var payload = await responseTask.Process();
            return unwrapper(payload);
        }
    }
}
