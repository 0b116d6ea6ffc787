/*
 * Sends an HTTP request asynchronously with a cancellation token, returning the response message.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace AppCore.Instrumentation
{
    public interface IHttpMessageHandler
    {
        Task<HttpResponseMessage> Send(HttpRequestMessage request, CancellationToken cancellationToken);
    }
}
